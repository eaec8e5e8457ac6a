/*
 * Drives one orb slot in an item view. Setup fills the name, stat text, icon and button for a
 * given orb and remembers the slot's orb list, while ResetSlot shows the empty state with a
 * per-type label. Clicking the slot opens the Glyph popup for the stored orb ID and, through
 * UncoverForPopup, lifts this slot above that popup until it closes. The other click handlers open
 * upgrade, enhance and swap popups keyed by the same ID, or unequip the orb locally and on the
 * server, each ending with an OrbQuickMenuHide event.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLOrbSlotBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI     _nameLabel;

        [SerializeField]
        private TextMeshProUGUI     _statLabel;

        [SerializeField]
        private GameObject          _orbIconParent;

        [SerializeField]
        private GameObject          _addRuneSprite;

        [SerializeField]
        private GameObject          _iconButton;

        [SerializeField]
        private Button              _equippedOrbButton;

        [SerializeField]
        private TextMeshProUGUI     _emptySlot;

        /// <summary>
        /// Stat type the slot accepts; ResetSlot uses it to choose the empty-slot label.
        /// </summary>
        [SerializeField]
        private GearItem.StatType   _orbType;

        /// <summary>
        /// Canvas whose sorting override puts the slot above the Glyph popup while it is uncovered.
        /// </summary>
        [SerializeField]
        private Canvas              _sortOrderCanvas;

        [SerializeField]
        private CanvasGroup         _canvasGroup;
            
        private QLItemIcon          _itemIcon;

        // DATA
        public GearItem             Orb { get; private set; }
        /// <summary>
        /// ID kept apart from Orb: it is 0 when the slot is empty, and the click handlers use it to
        /// look the item up again.
        /// </summary>
        private long                _orbId;
        /// <summary>
        /// Only main-hero slots react to OnClick and show the add-rune sprite when empty.
        /// </summary>
        private bool                _isMainHeroOrb;

        /// <summary>
        /// Orb IDs handed to the Glyph popup as its ItemsList.
        /// </summary>
        private List<long>          _orbListInCurrentItem       = new List<long>();

        private int?                _originalDepth              = null;
        public void Setup(GearItem orb, bool isMainHeroOrb, List<long> allOrbs)
        {
            Orb = orb;
            _orbId = orb != null ? orb.ID : 0;
            _isMainHeroOrb = isMainHeroOrb;

            // A null orb only logs and returns, so labels, icon and orb list from an earlier Setup
            // stay as they were; ResetSlot is what shows an empty slot.
            if (Orb == null)
            {
                Log.Message(MessageType.Warning, "Given orb is null, id : " + _orbId);
                return;
            }

            _orbListInCurrentItem = allOrbs;
            _addRuneSprite.SetActive(false);

            SetupName();
            SetupStat();
            SetupIcon();
            SetupButton();

            // Non-forced call: unless a Glyph popup is current for this orb, sorting and input are
            // restored.
            UncoverForPopup(_orbId, false);
        }

        private void SetupName()
        {
            _nameLabel.text = string.Empty;

            if (Orb == null) return;

            _nameLabel.text = Orb.Name.ToUpper();
        }

        private void SetupStat()
        {
            _statLabel.text = string.Empty;

            if (Orb == null || Orb.GetOrbType() == GearItem.StatType.Unknown)
                return;

            _statLabel.text = Orb.GetFullOrbStat();
            _statLabel.richText = true;
        }

        private void SetupButton()
        {
            _iconButton.gameObject.SetActive(Orb != null);
        }

        private void SetupIcon()
        {
            if (Orb == null) return;

            _orbIconParent.SetActive(true);

            // Icon created once through ResourceLoader and reused on later Setups.
            if (_itemIcon == null)
            {
                _itemIcon = ResourceLoader.CreateIcon(_orbIconParent.transform);
            }

            // Amount text and full orb type are always removed; the type element is also removed
            // when the item is not an orb, and parts show no enhance level.
            var config = new QLItemIcon.Config()
            {
                Item = Orb,
                IconSize = 126,
                EventType = GameEventType.ItemSelected,
                ForceAmount = -1,
                ShowLevel = true,
                ShowEnhance = !Orb.IsPart,
                ElementsToRemove = QLItemIcon.RemovableElement.AmountText |
                                    QLItemIcon.RemovableElement.FullOrbType |
                                    (!Orb.IsOrb ? QLItemIcon.RemovableElement.Type : 0)
            };
            _itemIcon.Set(config);
            _itemIcon.RefreshNewItemIcon();
        }

        private void UncoverForPopup(long orbID, bool forceShow = false)
        {
            // comparing to null because of problems with inactive objects
            if (this == null || this.Destroyed()) return;

            // Uncovering happens either on demand or when a Glyph popup is current and this slot
            // holds the orb with the given ID; every other path restores default sorting and
            // input.
            bool uncover = forceShow ||
                (Orb != null && orbID == Orb.ID && PopupManager.Instance.CurrentPopupType() == PopupType.Glyph);

            if (!uncover)
            {
                _sortOrderCanvas.overrideSorting = false;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
                return;
            }

            var popup = PopupManager.Instance.GetCurrentPopup();

            if (popup == null)
            {
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
                _sortOrderCanvas.overrideSorting = false;
                GLog.Info("Can't uncover bottom orb because can't get popup");
                return;
            }

            if (popup.PopupType != PopupType.Glyph)
            {
                _sortOrderCanvas.overrideSorting = false;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
                return;                
            }

            // Input is blocked while the slot is uncovered, so it is only drawn above the popup;
            // with a popup depth of 20, the slot sorts at 21.
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            _sortOrderCanvas.overrideSorting = true;
            _sortOrderCanvas.sortingOrder = popup.GetDepth() + 1;
        }

        public void ResetSlot(bool isMainHeroOrb)
        {
            _isMainHeroOrb = isMainHeroOrb;
            Orb = null;
            _orbId = 0;
            _addRuneSprite.SetActive(isMainHeroOrb);
            _nameLabel.text = string.Empty;
            _statLabel.text = string.Empty;
            _iconButton.SetActive(false);
            _orbIconParent.SetActive(false);

            if (_emptySlot != null)
            {
                switch(_orbType)
                {
                    case GearItem.StatType.Defence:
                        _emptySlot.text = Lexicon.GetByTextTag("I_DEFENSE_ORB");
                        break;
                    case GearItem.StatType.Attack:
                        _emptySlot.text = Lexicon.GetByTextTag("I_ATTACK_ORB");
                        break;
                    case GearItem.StatType.Health:
                        _emptySlot.text = Lexicon.GetByTextTag("I_HEALTH_ORB");
                        break;
                    default:
                        _emptySlot.text = string.Empty;
                        break;
                }
            }

        }

        public void OnClick()
        {
            // Slots of other heroes are display-only.
            if (!_isMainHeroOrb) return;

            // The item is read again from the world items by ID rather than taken from Orb.
            var glyph = GameMaster.World.Items.GetItem(_orbId);

            if (glyph == null)
            {
                Log.Message(MessageType.Error, "orb is null in OrbSlotBehaviour. ID: " + _orbId);
                return;
            }

            // Prevents opening a second Glyph popup.
            if (PopupManager.Instance.IsPopupVisible(PopupType.Glyph)) return;

            var setup = new QLOrbPopupBehaviour.GlyphPopupSetup()
            {
                Glyph = glyph,
                ItemsList = _orbListInCurrentItem
            };

            PopupManager.Instance.ShowPopup(PopupType.Glyph, setup, onClosed: () =>
            {
                // comparing to null because of problems with inactive objects
                if (this == null || this.Destroyed()) return;
                UncoverForPopup(_orbId);
            });

            // Called after ShowPopup so the Glyph popup can be found as the current popup; the
            // onClosed callback later calls it unforced to put the slot back.
            UncoverForPopup(_orbId, true);
        }

        public void OnClickUpgradeButton()
        {
            // The upgrade popup receives the ID in a dictionary under "glyphID".
            PopupManager.Instance.ShowPopup(PopupType.GlyphTransmutation, new Dictionary<string, object>()
            {
                { "glyphID", _orbId }
            }, onClosed: () => GameMaster.Events.Rise(GameEventType.OrbQuickMenuHide));
        }

        public void OnClickEnhanceButton()
        {
            // GlyphsToShow lists undocked glyphs other than this one, sorted by rarity.
            var setup = new QLOrbEnhancePopupBehaviour.Setup()
            {
                ChangeGlyphOption = false,
                MainGlyph = _orbId,
                GlyphsToShow = GetGlyphs()
            };
           
            PopupManager.Instance.ShowPopup(PopupType.GlyphsViewer, setup, onClosed: () => 
                                            GameMaster.Events.Rise(GameEventType.OrbQuickMenuHide));
        }

        public void OnClickChangeButton()
        {
            // Slot comes from the stored item's DockOwner, so the lookup must succeed before the
            // swap popup opens.
            var selectedGlyph = GameMaster.World.Items.GetItem(_orbId);

            if (selectedGlyph == null)
            {
                Log.Message(MessageType.Error, "Couldn't retrieve glyph by id: " + _orbId);
                return;
            }

            var setup = new QLOrbEnhancePopupBehaviour.Setup()
            {
                ChangeGlyphOption = true,
                MainGlyph = _orbId,
                Slot = selectedGlyph.DockOwner
            };

            PopupManager.Instance.ShowPopup(PopupType.GlyphSwap, setup, onClosed: () =>
                                            GameMaster.Events.Rise(GameEventType.OrbQuickMenuHide));
        }

        public void OnClickUnequipButton()
        {
            if (Orb == null)
            {
                Log.Message(MessageType.Error, "Orb is null, id: " + _orbId);
                return;
            }

            // Clears dock slot, placement and owner on the local data and stores it with an event
            // before the undock request is sent, so the UI updates without waiting for the server.
            // The two events then hide the quick menu and announce the dock change.
            Orb.Data.DockOwner = GearItem.EquipSlot.Unknown;
            Orb.Data.EquippedOn = GearItem.EquipedPlace.None;
            Orb.Data.Owner = 0;

            GameMaster.World.Items.UpdateOrAddItem(Orb.Data, sendEvent: true);
            GameMaster.Network.SendRequest(new ItemUndockGlyphRequest(_orbId));
            GameMaster.Events.Rise(GameEventType.OrbQuickMenuHide);
            GameMaster.Events.Rise(GameEventType.GlyphDocked);
        }

        private List<GearItem> GetGlyphs()
        {
            var filteredGlyphs = new List<GearItem>();
            var glyphs = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Glyphs, InventorySort.Level);
            // Walks the level-sorted inventory backwards, skipping docked glyphs and the slot's
            // own orb; the rarity sort afterwards sets the final order.
            for (int i = glyphs.Count - 1; i >= 0; i--)
            {
                if (glyphs[i].IsDocked || glyphs[i].ID == _orbId) continue;
                filteredGlyphs.Add(glyphs[i]);
            }

            filteredGlyphs.Sort((x, y) => x.CompareTo(y, InventorySort.Rarity));
            return filteredGlyphs;
        }
    }

}
