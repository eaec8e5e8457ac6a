/*
 * Shows an item requirement described by a Config of quality, item group, equip slot and emblem
 * id. Setup stores the config and runs four steps in turn: the quality frame, the quality stars,
 * the slot icon and the emblem icon. Each step first deactivates every object it controls and then
 * activates the matching one, so a slot can be set up again with a new config. Config's computed
 * properties sort the group into gear, orb, part or usable. The emblem icon is created on first
 * use and then reused.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace Questland {
    internal class QLQuestEventRequirementSlot : MonoBehaviour {
        public static readonly UnityEvent OnItemChanged = new UnityEvent();

        public class Config {
            public GearItem.ItemQuality quality;

            public GearItem.ItemGroup itemGroup;

            public GearItem.EquipSlot slot;

            public uint emblemId;

            /// <summary>
            /// GearOnly holds only for wearables with no specific slot; a wearable with a slot set
            /// is not GearOnly.
            /// </summary>
            public bool GearOnly => itemGroup == GearItem.ItemGroup.Wearable && slot == GearItem.EquipSlot.Unknown;

            public bool OrbOnly => itemGroup == GearItem.ItemGroup.Orb;

            public bool PartOnly => itemGroup == GearItem.ItemGroup.Part;

            /// <summary>
            /// Both usable groups, including the gift box and lock box group, count as usable.
            /// </summary>
            public bool UsableOnly => itemGroup == GearItem.ItemGroup.Usable ||
                                      itemGroup == GearItem.ItemGroup.UsableGiftboxLockbox;
        }

        [SerializeField] protected QLItemQualityStarsBehaviour _stars;

        [SerializeField] protected List<GameObject> _listOfSlotIcons;

        [SerializeField] protected List<GameObject> _orbFrames;

        [SerializeField] protected List<GameObject> _partFrames;

        [SerializeField] protected List<GameObject> _gearFrames;

        [SerializeField] protected List<GameObject> _frames;
        [SerializeField] protected List<GameObject> _statTypes;

        [SerializeField] protected GameObject _universalGearIcon;

        [SerializeField] protected GameObject _universalUsableIcon;

        [SerializeField] protected GameObject _universalGearPartFrame;

        [SerializeField] protected GameObject _universalOrbFrame;

        [SerializeField] protected RectTransform _itemIconParent;

        [SerializeField] protected RectTransform _reqItemIconParent;

        [SerializeField] protected RectTransform _reqEmblemIconParent;

        [SerializeField] protected GameObject _insertedItem;

        [SerializeField] protected GameObject _notInsertedItem;

        private QLItemIcon _icon;

        private QLItemIcon _reqItemIcon;

        protected QLItemIcon _reqEmblemIcon;

        protected Config _config;

        public void Setup(Config config) {
            _config = config;
            SetupSlot();
        }

        private void SetupSlot() {
            // Setup may receive null; in that case nothing on the slot is changed.
            if(_config == null)
                return;

            SetupFrame();
            SetupQualityStars();
            SetupReqEquipSlot();
            SetupRequiredEmblem();
        }

        private void SetupFrame() {
            foreach(var frame in _frames.Each()) {
                frame.Deactivate();
            }

            foreach(var frame in _gearFrames.Each()) {
                frame.Deactivate();
            }

            foreach(var frame in _orbFrames.Each()) {
                frame.Deactivate();
            }

            foreach(var frame in _partFrames.Each()) {
                frame.Deactivate();
            }

            _universalGearPartFrame.Deactivate();
            _universalOrbFrame.Deactivate();

            // Common quality uses the universal frames: the orb frame for orbs, and the gear and
            // part frame for everything else.
            if(_config.quality == GearItem.ItemQuality.Common) {
                if(_config.OrbOnly) {
                    _universalOrbFrame.Activate();
                }
                else {
                    _universalGearPartFrame.Activate();
                }
            }
            else {
                // Other qualities index the frame lists by the quality's enum value minus one, or
                // minus two for orbs, floored at 0: a value of 4 picks index 3, or index 2 for an
                // orb. The group decides which list is used, checked in the order parts, orbs,
                // gear, then the general list.
                var index = _config.OrbOnly ? (int) _config.quality - 2 : (int) _config.quality - 1;
                index = index < 0 ? 0 : index;

                if(_config.PartOnly) {
                    _partFrames[index].SetActive(true);
                }
                else if(_config.OrbOnly) {
                    _orbFrames[index].SetActive(true);
                }
                else if(_config.GearOnly) {
                    _gearFrames[index].SetActive(true);
                }
                else {
                    _frames[index].SetActive(true);
                }
            }
        }

        protected virtual void SetupRequiredEmblem() {
            // emblemId is unsigned, so this tests for zero. No emblem, no icon item, or no icon
            // instance each hide the emblem area.
            if(_config == null || _config.emblemId <= 0) {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }

            var gearItemIcon = GameMaster.World.WearableSets.GetSetIconItem(_config.emblemId);
            if(gearItemIcon == null) {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }

            var emblemIcon = GetIcon(ref _reqEmblemIcon, _reqEmblemIconParent);
            if(emblemIcon == null) {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }

            // The icon size comes from the parent's width, truncated to an int, and the amount and
            // level elements are removed.
            var icon = new QLItemIcon.Config {
                Item = gearItemIcon,
                IconSize = (int) _reqEmblemIconParent.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            };

            emblemIcon.Set(icon);
            _reqEmblemIconParent.gameObject.Activate();
        }


        private void SetupQualityStars() {
            // Unknown quality hides the stars; any other value shows them left-aligned.
            if(_config == null || _config.quality == GearItem.ItemQuality.Unknown) {
                _stars.gameObject.Deactivate();
                return;
            }

            _stars.gameObject.Activate();
            _stars.SetQuality(_config.quality, QLGrid.ChildAlign.Left);
        }

        private void SetupReqEquipSlot() {
            foreach(var iconGameObject in _listOfSlotIcons) {
                iconGameObject.Deactivate();
            }

            _universalGearIcon.Deactivate();
            _universalUsableIcon.Deactivate();


            if(_config.PartOnly) {
                // Parts use the icon at index 10, which is shown only if the list holds more than
                // 10 entries.
                var partIconIndex = 10;

                if(_config.PartOnly && partIconIndex < _listOfSlotIcons.Count) {
                    _listOfSlotIcons[partIconIndex].SetActive(true);
                }
            }

            // With no slot set, a generic icon is shown: the usable icon for usables, the gear
            // icon for other items, and none for orbs or parts.
            if(_config.slot == GearItem.EquipSlot.Unknown) {
                if(_config.UsableOnly) {
                    _universalUsableIcon.Activate();
                }
                else if(!_config.OrbOnly && !_config.PartOnly) {
                    _universalGearIcon.Activate();
                }

                return;
            }

            // Each equip slot maps to a fixed position in _listOfSlotIcons, so the list's order
            // must match these indices. Slot values not listed here show no icon.
            switch(_config.slot) {
                case GearItem.EquipSlot.Head: _listOfSlotIcons[2].SetActive(true); break;
                case GearItem.EquipSlot.Chest: _listOfSlotIcons[0].SetActive(true); break;
                case GearItem.EquipSlot.Hands: _listOfSlotIcons[1].SetActive(true); break;
                case GearItem.EquipSlot.Legs: _listOfSlotIcons[6].SetActive(true); break;
                case GearItem.EquipSlot.Ring: _listOfSlotIcons[5].SetActive(true); break;
                case GearItem.EquipSlot.Amulet: _listOfSlotIcons[8].SetActive(true); break;
                case GearItem.EquipSlot.MainHand: _listOfSlotIcons[3].SetActive(true); break;
                case GearItem.EquipSlot.OffHand: _listOfSlotIcons[4].SetActive(true); break;
                case GearItem.EquipSlot.Talisman: _listOfSlotIcons[7].SetActive(true); break;
            }
        }

        /// <summary>
        /// Returns the cached icon if there is one. Otherwise it creates the icon under parent and
        /// stores it through ref, so the caller's field keeps it for the next call.
        /// </summary>
        protected QLItemIcon GetIcon(ref QLItemIcon icon, Transform parent) {
            if(icon != null)
                return icon;

            icon = ResourceLoader.CreateIcon(parent);
            return icon;
        }
    }
}
