/*
 * Narrows the generic selection list for collection slots. SetupList stores the slot's stat type
 * from the popup's Config (Health when it is absent) and the ids already equipped in collections.
 * Those ids decide availability: an item marked not active still counts as available if it is
 * already equipped in a collection. Unavailable items draw at 0.4 alpha and raise an alert instead
 * of being selected. The stat type chooses the inventory sort. A toggle saved in gameplay settings
 * decides whether equipped items go first, and flipping it rebuilds the list through SetupList.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	public class QLCollectionSelectionListBehaviour : QLSelectionListBehaviour
	{
		[SerializeField] private UnityEngine.UI.Toggle _toggle;
		[SerializeField] private GameObject _statsFrame;

		private GearItem.StatType       _statType;
		private HashSet<long>           _equippedInCollectionItems;

		public override void SetupList (QLSelectionListBehaviour.Config config)
		{
			_toggle.isOn = GameplaySettings.ShowEquippedGearsInCollection.Get();

			QLCollectionChooseItemPopupBehaviour.Config collectionConfig = config as QLCollectionChooseItemPopupBehaviour.Config;
			// Any config that is not the collection popup's Config, including null, falls back to
			// Health.
			_statType = collectionConfig?.StatType ?? GearItem.StatType.Health;
			// Read again on every SetupList, including after a toggle change, so availability and
			// ordering follow the current equip state.
			_equippedInCollectionItems = GameMaster.World.Hero.Gear.GetEquippedInCollectionItemsIds();
			base.SetupList (config);
		}

		protected override MonoBehaviour CreateItem ()
		{
			var                                 itemIcon = ResourceLoader.CreateIcon (_grid.transform);

			// Unity's boolean check skips a null or destroyed icon. Such an icon gets no frame
			// here, and SetItem's cast then returns early for it.
			if (itemIcon)
			{
				itemIcon.CreateStateFrame(_statsFrame);
			}

			return itemIcon;
		}

		protected override void SetItem (object itemObject, UnityEngine.MonoBehaviour slot, int index)
		{
			base.SetItem (itemObject, slot, index);

			// Icons built here get their stats frame refreshed each time they are assigned an
			// item.
			QLItemIcon itemIcon = slot as QLItemIcon;
			if (itemIcon == null)
			{
				return;
			}

			UpdateIconStatFrame (itemIcon);
		}

		protected override QLItemIcon.Config GetItemConfig (GearItem item)
		{
			QLItemIcon.Config cfg =  new QLItemIcon.Config
			{
				Item                = item,
				IconSize            = 108,
				Alpha               = ItemIsAvailable(item.ID) ? 1.0f : 0.4f,
				OnItemSelected      = (long itemID) =>
				{
					// SelectOption.Select selects many items; every other option goes through the
					// single-item path below.
					if (_config.SelectOption == SelectOption.Select)
					{
						SelectManyItems (itemID);
					}
					else
					{
						SelectSingleItem (itemID);
					}
				},
				ShowEnhance = true
			};

			return cfg;
		}

		private void UpdateIconStatFrame (QLItemIcon itemIcon)
		{
			// An icon reaching here without a frame gets one created lazily, and the frame is
			// checked again before it is used.
			if (itemIcon.StatsFrame == null)
			{
				itemIcon.CreateStateFrame(_statsFrame);
			}

			if (itemIcon.StatsFrame != null)
			{
				GearItem.StatType itemStatType = _statType;
				GearItem item = itemIcon.Item;
				// The slot's stat type comes from the collection the item is already equipped on
				// and its slot there. It is shown next to the stat chosen for this list.
				GearItem.StatType slotStatType = GameMaster.World.Config.GetCollectionSlotType(item.GetEquipedOnCollectionType(), item.CollectionSlot);

				itemIcon.StatsFrame.SetValues(item, itemStatType, slotStatType, true);
			}
		}

		protected override HashSet<long> GetItemsToShowOnFirstPositions()
		{
			// When the toggle is off, an empty set is returned, so no item is pulled to the front.
			return _toggle.isOn ? _equippedInCollectionItems : new HashSet<long>();
		}

		protected override InventorySort GetCurrentSortType()
		{
			switch (_statType)
			{
				case GearItem.StatType.Health:
					return InventorySort.StatHealth;
				case GearItem.StatType.Attack:
					return InventorySort.StatAttack;
				case GearItem.StatType.Defence:
					return InventorySort.StatDefence;
				case GearItem.StatType.Magic:
					return InventorySort.StatMagic;
				// Stat types other than the four listed get no stat-based sort.
				default:
					return InventorySort.None;
			}
		}

		protected override void SelectSingleItem (long itemID)
		{
			if (!ItemIsAvailable(itemID))
			{
				AlertManager.Instance.ShowAlert(NOT_SELECTABLE_ITEM_ALERT_TAG);
				return;
			}

			// Id 0 and a missing listener are ignored. The old selection is cleared first, so at
			// most one id stays selected. In the choose-item popup the callback closes the popup.
			if (itemID != 0 &&
			    _config.OnItemSelectedAction != null)
			{
				_config.SelectedItems.Clear();
				_config.SelectedItems.Add (itemID);

				_grid.RefreshAllItems();
				_config.OnItemSelectedAction.Invoke (itemID);
			}
		}

		private bool ItemIsAvailable(long itemID)
		{
			// Example: an id in ItemsNotActive but also in the equipped set counts as available;
			// an id in ItemsNotActive alone does not.
			return !_config.ItemsNotActive.Contains (itemID) || _equippedInCollectionItems.Contains(itemID);
		}

		public void OnToggleValueChange()
		{
			if (_toggle != null)
			{
				// The setting is saved before the rebuild, because SetupList reads the toggle
				// state back from it.
				GameplaySettings.ShowEquippedGearsInCollection.Set(_toggle.isOn);
			}

			if (_config != null)
			{
				SetupList (_config);
			}
		}
	}

}
