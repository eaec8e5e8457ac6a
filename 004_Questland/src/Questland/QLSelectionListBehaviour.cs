/*
 * Shows a scrollable grid of gear item IDs that the user picks one or several from, driven by a
 * Config given to SetupList. A reload sorts the IDs, clears the grid and rebuilds the template
 * filter. It then adds optional leading items, the main items and optional trailing items, lays
 * out the grid and refreshes the tabs. The grid calls back into CreateItem and SetItem for each
 * slot. Taps go to single or multi selection according to the config, and both edit the config's
 * SelectedItems and notify OnItemSelectedAction. Subclasses change what is shown, its order and
 * its handling through the protected virtual hooks.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Questland
{

	public class QLSelectionListBehaviour : MonoBehaviour
	{
		[SerializeField]
		private ScrollRect _scrollView;

		[SerializeField]
		protected QLLoopGrid _grid;

		[Header("Tabs")]
		[SerializeField]
		protected Transform _tabGrid;

		[SerializeField]
		protected GameObject _tabsParent;

		[SerializeField]
		protected QLHeroInventoryButton _buttonPrefab;

		/// <summary>
		/// Select allows several picks up to HowManyCanBeSelected; Single replaces the selection
		/// with the tapped item.
		/// </summary>
		public enum SelectOption
		{
			Single,
			Select
		}
		
		/// <summary>
		/// Chooses which equipped items make items of the same template dimmed and unselectable in
		/// this list.
		/// </summary>
		public enum DisableFilter
		{
			None,
			Collections,
			Gear
		}
		
		/// <summary>
		/// Clicking a tab copies its two sets into the config and reloads the list.
		/// </summary>
		public class Tab
		{
			public string Title;
			public HashSet<long> ActiveItems;
			public HashSet<long> InactiveItems;
		}
		
		/// <summary>
		/// SetupList keeps this same instance, so selection changes edit the caller's SelectedItems
		/// list and tab clicks overwrite ItemsToChoose and ItemsNotActive on it.
		/// </summary>
		public class Config
		{
			/// <summary>
			/// Required; when null SetupList warns and shows nothing.
			/// </summary>
			public HashSet<long> ItemsToChoose;

			/// <summary>
			/// IDs shown dimmed that raise an alert instead of being selected.
			/// </summary>
			public HashSet<long> ItemsNotActive;

			public List<long> SelectedItems;

			public OnItemSelected OnItemSelectedAction;

			public SelectOption SelectOption = SelectOption.Select;

			/// <summary>
			/// Only checked in multi selection.
			/// </summary>
			public int HowManyCanBeSelected = 1;

			public bool IsSortingEnabled = true;

			public InventorySort ForcedSortingType = InventorySort.None;

			public bool ReverseSort;

			public bool DivisibleFirst;
			
			public DisableFilter Disable;
			
			public Tab[] Tabs;
		}
		
		protected const string NOT_SELECTABLE_ITEM_ALERT_TAG = "I_CANNOT_EQUIP_ALREADY_EQUIPPED_OR_IN_COLLECTION";
		protected const string NOT_MEETING_DIVIDE_REQUIREMENTS_TAG = "T_CANT_DIVIDE_INFO";
		protected const string I_CANNOT_EQUIP_SAME_IN_COLLECTION = "I_CANNOT_EQUIP_SAME_IN_COLLECTION";

		protected Config _config;

		/// <summary>
		/// Kept alongside SelectedItems; SetupList starts it at that list's size.
		/// </summary>
		private int _selectedCount;

		/// <summary>
		/// Template IDs of the items chosen by the Disable filter, rebuilt on every reload.
		/// </summary>
		private readonly List<uint> _filteredTemplateIds = new List<uint>();
		private readonly List<QLHeroInventoryButton> _tabButtons = new List<QLHeroInventoryButton>();

		/// <summary>
		/// Not reset by SetupList, so a new config keeps the previously selected tab index.
		/// </summary>
		private int _selectedTabIndex;

		public virtual void SetupList(Config config)
		{
			_config = config;

			if (!ValidateConfig())
			{
				return;
			}

			_selectedCount = _config.SelectedItems.Count;
			ReloadItems(true);
		}

		protected void Awake()
		{
			// The grid creates and fills slots through these, so they are set in Awake before any
			// reload can run.
			_grid.OnGridItemCreateDelegate = CreateItem;
			_grid.OnUpdateGridItemDelegate = SetItem;
		}

		private bool ValidateConfig()
		{
			if (_config.ItemsToChoose == null)
			{
				GLog.Warning("QLSelectionListBehaviour - items and tabs are not defiend");
				return false;
			}

			// Fills in empty collections so later Contains calls never meet null.
			_config.ItemsNotActive = _config.ItemsNotActive ?? new HashSet<long>();
			_config.SelectedItems = _config.SelectedItems ?? new List<long>();

			return true;
		}

		public void RemoveSlots()
		{
			_grid.RemoveAllChilds();
		}

		protected virtual MonoBehaviour CreateItem()
		{
			QLItemIcon item = ResourceLoader.CreateIcon(_grid.transform);

			return item;
		}

		protected virtual void SetItem(object itemObject, MonoBehaviour slot, int index)
		{
			GearItem gearItem = itemObject as GearItem;
			QLItemIcon item = slot as QLItemIcon;

			if (item == null || gearItem == null)
			{
				return;
			}

			QLItemIcon.Config cnf = GetItemConfig(gearItem);

			// A matching template replaces both the alpha (0.5, against 0.4 for inactive items)
			// and the tap handler from GetItemConfig.
			if (_filteredTemplateIds.Contains(gearItem.TemplateID))
			{
				cnf.Alpha = 0.5f;
				cnf.OnItemSelected = id =>
				{
					AlertManager.Instance.ShowAlert(I_CANNOT_EQUIP_SAME_IN_COLLECTION);
				};
			}

			item.Set(cnf);
			item.SetBackgroundFrame(!gearItem.IsOrb);
			
			// Highlight is recomputed every time a slot is filled, so RefreshAllItems is enough to
			// show selection changes.
			item.IsSelected = _config.SelectedItems.Contains(gearItem.ID);
		}

		protected virtual QLItemIcon.Config GetItemConfig(GearItem item)
		{
			return new QLItemIcon.Config
			{
				Item = item,
				IconSize = 108,
				Alpha = _config.ItemsNotActive.Contains(item.ID) ? 0.4f : 1f,
				OnItemSelected = itemID =>
				{
					if (_config.SelectOption == SelectOption.Select)
					{
						SelectManyItems(itemID);

						return;
					}
					SelectSingleItem(itemID);
				},
				ShowEnhance = true
			};
		}

		public virtual void ReloadItems(bool repositionScroll)
		{
			HashSet<long> itemsToShow = GetItemsToShow();
			
			if (itemsToShow == null)
			{
				return;
			}

			HashSet<long> sortedHash = GameMaster.Hero.Gear.SortGearItemsHash(itemsToShow, GetCurrentSortType(), _config.DivisibleFirst);

			// Reverses by copying the sorted IDs into a list, reversing it and building a new set
			// from it.
			if (_config.ReverseSort)
			{
				List<long> sortedList = new List<long>(sortedHash);
				sortedList.Reverse();
				sortedHash = new HashSet<long>(sortedList);
			}

			// The grid is cleared before the filter is rebuilt, so SetItem sees the fresh filter;
			// groups are added top, main, then end.
			_grid.RemoveAllGridItems();

			PrepareFilter();
			AddItemsOnTopOfTheList();
			AddItemsTogrid(sortedHash);
			AddItemsOnEndOfTheList();
			
			_grid.Reposition(false);

			if (repositionScroll)
			{
				// A normalized position of 1 scrolls to the top.
				_scrollView.verticalNormalizedPosition = 1f;
			}

			SetTabs();
		}
		
		private void PrepareFilter()
		{
			_filteredTemplateIds.Clear();

			IEnumerable<GearItem> itemsToIgnore = null;

			switch (_config.Disable)
			{
				case DisableFilter.Collections:
				{
					itemsToIgnore = GameMaster.World.Items.GetEquippedInCollections();

					break;
				}
				
				case DisableFilter.Gear:
				{
					itemsToIgnore = GameMaster.World.Items.GetEquippedItems(GearItem.EquipedPlace.Hero);

					break;
				}
			}

			if (itemsToIgnore != null)
			{
				foreach (GearItem item in itemsToIgnore)
				{
					_filteredTemplateIds.Add(item.TemplateID);
				}
			}
		}
		
		private void SetTabs()
		{
			if (_config.Tabs == null)
			{
				// Without tabs the tab parent is hidden, if one is assigned.
				if (_tabsParent == null)
				{
					return;
				}

				_tabsParent.SetActive(false);

				return;
			}

			_tabsParent.SetActive(true);

			Tab[] tabs = _config.Tabs;

			// Runs to the larger of the tab count and the existing buttons, so buttons left from a
			// longer tab set are hidden; 2 tabs after 4 hides buttons 2 and 3.
			for (int i = 0; i < Mathf.Max(tabs.Length, _tabButtons.Count); i++)
			{
				if (i >= tabs.Length)
				{
					_tabButtons[i].gameObject.SetActive(false);
				}
				else
				{
					QLHeroInventoryButton button = GetTabButton(i);
					
					button.SetText(tabs[i].Title);
					// Passes false only for the selected tab.
					button.SetButton(i != _selectedTabIndex, OnClickSetTabIndex);

					_tabButtons[i].gameObject.SetActive(true);
				}
			}
		}

		private QLHeroInventoryButton GetTabButton(int index)
		{
			// The loop asks for indices in order, so at most one button is created per call and
			// index equals Count when it is.
			if (index >= _tabButtons.Count)
			{
				_tabButtons.Add(Instantiate(_buttonPrefab, _tabGrid, false));
			}
			
			return _tabButtons[index];
		}

		private void AddItemsOnEndOfTheList()
		{
			HashSet<long> itemsToShow = GetItemsToShowAtLastsPositions();
			
			if (itemsToShow == null)
			{
				return;
			}

			HashSet<long> sortedHash = GameMaster.Hero.Gear.SortGearItemsHash(itemsToShow, GetCurrentSortType(), _config.DivisibleFirst);

			if (_config.ReverseSort)
			{
				List<long> sortedList = new List<long>(sortedHash);
				sortedList.Reverse();
				sortedHash = new HashSet<long>(sortedList);
			}

			AddItemsTogrid(sortedHash);
		}

		private void AddItemsOnTopOfTheList()
		{
			HashSet<long> itemsToShow = GetItemsToShowOnFirstPositions();
			
			if (itemsToShow == null)
			{
				return;
			}

			HashSet<long> sortedHash = GameMaster.Hero.Gear.SortGearItemsHash(itemsToShow, GetCurrentSortType(), _config.DivisibleFirst);

			if (_config.ReverseSort)
			{
				List<long> sortedList = new List<long>(sortedHash);
				sortedList.Reverse();
				sortedHash = new HashSet<long>(sortedList);
			}

			AddItemsTogrid(sortedHash);
		}

		private void AddItemsTogrid(HashSet<long> sortedHash)
		{
			foreach (long itemID in sortedHash.Each())
			{
				GearItem item = GameMaster.World.Items.GetItem(itemID);

				_grid.AddGridItem(item);
			}
		}

		/// <summary>
		/// Hook for items added after the main list; null adds nothing.
		/// </summary>
		protected virtual HashSet<long> GetItemsToShowAtLastsPositions()
		{
			return null;
		}
		
		/// <summary>
		/// Hook for items added before the main list; null adds nothing.
		/// </summary>
		protected virtual HashSet<long> GetItemsToShowOnFirstPositions()
		{
			return null;
		}

		/// <summary>
		/// Sort type used for all three item groups.
		/// </summary>
		protected virtual InventorySort GetCurrentSortType()
		{
			return InventorySort.Rarity;
		}
		
		protected virtual HashSet<long> GetItemsToShow()
		{
			return _config.ItemsToChoose;
		}

		protected virtual void SelectManyItems(long itemID)
		{
			if (_config.ItemsNotActive.Contains(itemID))
			{
				ShowError();
				
				return;
			}

			// Tapping a selected item deselects it. With a limit of 2 and A and B chosen, tapping
			// C changes nothing, but tapping A removes it and C can then be added.
			// OnMultiSelectionChanged runs in every case that reaches the end.
			if (_config.SelectedItems.Contains(itemID))
			{
				_config.SelectedItems.Remove(itemID);
				_selectedCount--;
				_grid.RefreshAllItems();

				if (_config.OnItemSelectedAction != null)
				{
					_config.OnItemSelectedAction(itemID);
				}
			} 
			else if (_selectedCount < _config.HowManyCanBeSelected)
			{
				_config.SelectedItems.Add(itemID);
				_selectedCount++;
				_grid.RefreshAllItems();

				if (_config.OnItemSelectedAction != null)
				{
					_config.OnItemSelectedAction(itemID);
				}
			}

			OnMultiSelectionChanged();
		}

		protected virtual void OnMultiSelectionChanged()
		{}

		protected virtual void SelectSingleItem(long itemID)
		{
			if (_config.ItemsNotActive.Contains(itemID))
			{
				ShowError();

				return;
			}

			// 0 is the ID OnClickRemoveButton sends for an empty selection, so it is ignored here.
			if (itemID == 0)
			{
				return;
			}
			
			// Without a callback the selection is left unchanged.
			if (_config.OnItemSelectedAction != null)
			{
				_config.SelectedItems.Clear();
				_config.SelectedItems.Add(itemID);
				_grid.RefreshAllItems();
				_config.OnItemSelectedAction(itemID);
			}
		}

		public void OnClickRemoveButton()
		{
			if (_config.OnItemSelectedAction != null)
			{
				_config.SelectedItems.Clear();
				_selectedCount = 0;
				_grid.RefreshAllItems();
				// Reports 0 as the cleared selection.
				_config.OnItemSelectedAction(0);
			}
		}

		private void ShowError()
		{
			// On the divide screen the alert explains the divide requirement instead.
			if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.ForgeDivide)
			{
				AlertManager.Instance.ShowAlert(NOT_MEETING_DIVIDE_REQUIREMENTS_TAG);
			}
			else
			{
				AlertManager.Instance.ShowAlert(NOT_SELECTABLE_ITEM_ALERT_TAG);
			}
		}
		
		public void OnClickSetTabIndex(int value)
		{
			if (_config == null || _config.Tabs == null)
			{
				Log.Message(MessageType.Warning, "Config is null or tabs are not defined");
				
				return;
			}

			// Example: with 3 tabs, 5 becomes 2 and -1 becomes 0.
			_selectedTabIndex = Mathf.Clamp(value, 0, _config.Tabs.Length - 1);

			Tab tab = _config.Tabs[_selectedTabIndex];

			// The reload reads these through GetItemsToShow and GetItemConfig.
			_config.ItemsToChoose = tab.ActiveItems;
			_config.ItemsNotActive = tab.InactiveItems;

			ReloadItems(true);
		}
	}
}
