/*
 * Shows one item requirement as a slot: a quality frame, quality stars, an equip-slot icon and an
 * optional set emblem icon, all chosen from the Config given to Setup. Each step first deactivates
 * every object it controls and then activates the ones the config selects, so a new Setup call
 * leaves nothing from an earlier config visible. Frame and slot choices index serialized lists, so
 * the order of those lists in the inspector must match the quality values and SlotTypeArrayIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Tornelia.Stone.Extensions;

namespace Questland {
	class QLQuestsGroupRequirementSlot : MonoBehaviour {
		public static readonly UnityEvent OnItemChanged = new UnityEvent();
        
		[SerializeField] protected QLItemQualityStarsBehaviour _stars = null;
		[SerializeField] protected List<GameObject> _listOfSlotIcons;
		[SerializeField] protected List<GameObject> _orbFrames;
		[SerializeField] protected List<GameObject> _partFrames;
		[SerializeField] protected List<GameObject> _gearFrames;
		[SerializeField] protected List<GameObject> _frames;
		[SerializeField] protected List<GameObject> _statTypes;
		
		[SerializeField] protected GameObject _universalGearIcon = null;
		[SerializeField] protected GameObject _universalUsableIcon = null;
		[SerializeField] protected GameObject _universalGearPartFrame = null;
		[SerializeField] protected GameObject _universalOrbFrame = null;
		
		[SerializeField] protected RectTransform _itemIconParent = null;
		[SerializeField] protected RectTransform _reqItemIconParent = null;
		[SerializeField] protected RectTransform _reqEmblemIconParent = null;
		
		[SerializeField] protected GameObject _insertedItem = null;
		[SerializeField] protected GameObject _notInsertedItem = null;
		
		private QLItemIcon _icon;
		private QLItemIcon _reqItemIcon;
		protected QLItemIcon _reqEmblemIcon;
		protected Config _config;

		public void Setup(Config config) {
			_config = config;
			SetupSlot();
		}
		
		private void SetupSlot() {
			// A null config leaves the slot as it was.
			if (_config == null) {
				return;
			}
			SetupFrame();
			SetupQualityStars();
			SetupReqEquipSlot();
			SetupRequiredEmblem();
		}

		private void SetupFrame() {
			foreach (GameObject frame in _frames.Each()) {
				frame.Deactivate();
			}
			foreach (GameObject frame in _gearFrames.Each()) {
				frame.Deactivate();
			}
			foreach (GameObject orb in _orbFrames.Each()) {
				orb.Deactivate();
			}
			foreach (GameObject part in _partFrames.Each()) {
				part.Deactivate();
			}
			_universalGearPartFrame.Deactivate();
			_universalOrbFrame.Deactivate();
			
			// Unknown quality has no graded frame, so a universal frame is shown: the orb frame
			// for orbs, and the gear-and-part frame for everything else.
			if (_config.quality == GearItem.ItemQuality.Unknown) {
				if (_config.OrbOnly) {
					_universalOrbFrame.Activate();
				} else {
					_universalGearPartFrame.Activate();
				}
			}
			else {
				// The lists start at the lowest quality, so (int)quality minus 1 picks the frame,
				// and orb frames start one quality higher. A quality of 3 gives index 2 in most
				// lists and index 1 in _orbFrames; results below 0 are clamped to 0.
				int frameIndex = _config.OrbOnly ? (int) _config.quality - 2 : (int) _config.quality - 1;
				frameIndex = frameIndex < 0 ? 0 : frameIndex;
				// Part takes priority over orb, orb over slotless gear, and any other item uses
				// the general frames.
				if (_config.PartOnly) {
					_partFrames[frameIndex].SetActive(true);
				} else if (_config.OrbOnly) {
					_orbFrames[frameIndex].SetActive(true);
				} else if (_config.GearOnly) {
					_gearFrames[frameIndex].SetActive(true);
				} else {
					_frames[frameIndex].SetActive(true);
				}
			}
		}

		/// <summary>
		/// Hidden when there is no emblem id, no icon item for that set, or no icon could be
		/// created. Otherwise the icon is built once and reused, sized to the parent's width,
		/// without amount and level labels.
		/// </summary>
		protected virtual void SetupRequiredEmblem() {
			if (_config == null || _config.emblemId <= 0) {
				_reqEmblemIconParent.gameObject.Deactivate();
				return;
			}
			
			GearItem item = GameMaster.World.WearableSets.GetSetIconItem(_config.emblemId);

			if (item == null) {
				_reqEmblemIconParent.gameObject.Deactivate();
				return;
			}

			QLItemIcon icon = GetIcon(ref _reqEmblemIcon, _reqEmblemIconParent);

			if (icon == null) {
				_reqEmblemIconParent.gameObject.Deactivate();
				return;
			}

			QLItemIcon.Config config = new QLItemIcon.Config {
				Item = item,
				IconSize = (int) _reqEmblemIconParent.sizeDelta.x,
				ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
			};
			icon.Set(config);
			_reqEmblemIconParent.gameObject.Activate();
		}
		
		private void SetupQualityStars() {
			if (_config == null || _config.quality == GearItem.ItemQuality.Unknown) {
				_stars.gameObject.Deactivate();
				return;
			}
			_stars.gameObject.Activate();
			_stars.SetQuality(_config.quality, QLGrid.ChildAlign.Left);
		}
		
		private void SetupReqEquipSlot() {
			foreach (var icon in _listOfSlotIcons) {
				icon.Deactivate();
			}
			_universalGearIcon.Deactivate();
			_universalUsableIcon.Deactivate();

			// Parts also show the emblem slot icon, but only if the list is long enough to hold
			// that index.
			if (_config.PartOnly) {
				int partIndex = (int)SlotTypeArrayIndex.Emblem;
				if (_config.PartOnly && partIndex < _listOfSlotIcons.Count) {
					_listOfSlotIcons[partIndex].SetActive(true);
				}
			}
			
			// Each known slot turns on the list entry named in SlotTypeArrayIndex, so
			// _listOfSlotIcons must hold its icons in that order.
			switch (_config.slot) {
				// With no slot, usables get the usable icon and other non-orb items the gear icon;
				// orbs and parts get none.
				case GearItem.EquipSlot.Unknown:
					if (_config.UsableOnly) {
						_universalUsableIcon.Activate();
					} else if (!_config.OrbOnly && !_config.PartOnly) {
						_universalGearIcon.Activate();
					}
					break;
				case GearItem.EquipSlot.Head:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Head].SetActive(true);
					break;
				case GearItem.EquipSlot.Chest:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Chest].SetActive(true);
					break;
				case GearItem.EquipSlot.Hands:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Hands].SetActive(true);
					break;
				case GearItem.EquipSlot.Legs:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Legs].SetActive(true);
					break;
				case GearItem.EquipSlot.Ring:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Ring].SetActive(true);
					break;
				case GearItem.EquipSlot.Amulet:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Amulet].SetActive(true);
					break;
				case GearItem.EquipSlot.MainHand:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Mainhand].SetActive(true);
					break;
				case GearItem.EquipSlot.OffHand:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Offhand].SetActive(true);
					break;
				case GearItem.EquipSlot.Talisman:
					_listOfSlotIcons[(int) SlotTypeArrayIndex.Talisman].SetActive(true);
					break;
			}
		}
		
		/// <summary>
		/// Returns the icon already stored in the caller's field, or creates one under parent and
		/// stores it there through ref, so later calls reuse it.
		/// </summary>
		protected QLItemIcon GetIcon(ref QLItemIcon icon, Transform parent) {
			if (icon != null) {
				return icon;
			}

			icon = ResourceLoader.CreateIconOptimized(parent, QLItemIconElements.None);
			return icon;
		}

		/// <summary>
		/// Position in _listOfSlotIcons of each slot icon; Emblem sits at 10, not 9.
		/// </summary>
		private enum SlotTypeArrayIndex {
			Chest = 0,
			Hands = 1,
			Head = 2,
			Mainhand = 3,
			Offhand = 4,
			Ring = 5,
			Legs = 6,
			Talisman = 7,
			Amulet = 8,
			Emblem = 10
		}
		
		/// <summary>
		/// Each derived flag needs a different itemGroup, so at most one of them is true at a time.
		/// </summary>
		public class Config {
			public GearItem.ItemQuality quality;
			public GearItem.ItemGroup itemGroup;
			public GearItem.EquipSlot slot;
			/// <summary>
			/// 0 means no emblem requirement, and SetupRequiredEmblem then hides the emblem icon.
			/// </summary>
			public uint emblemId = 0;
			
			//if it's a type of gear with undefined slot, only mark as "gear" type. 
			public bool GearOnly { get { return itemGroup == GearItem.ItemGroup.Wearable && slot == GearItem.EquipSlot.Unknown; } }

			//if slot is orb, mark it as "orb only" regardless of any other states.
			public bool OrbOnly { get { return itemGroup == GearItem.ItemGroup.Orb; } }

			//if slot is part, mark it as "part only" regardless of any other states.
			public bool PartOnly { get { return itemGroup == GearItem.ItemGroup.Part; } }

			/// <summary>
			/// Covers both Usable and UsableGiftboxLockbox.
			/// </summary>
			public bool UsableOnly { get { return itemGroup == GearItem.ItemGroup.Usable || itemGroup == GearItem.ItemGroup.UsableGiftboxLockbox; } }

		}
	}
}
