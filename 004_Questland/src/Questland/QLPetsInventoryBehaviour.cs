/*
 * Drives the pets inventory screen: it lists the hero's pets in a loop grid, sorted and optionally
 * filtered, and shows the equipped pets of the selected pet configuration, numbered 1 to 4.
 * OnEnable hooks up the sorter, loads the filter, sets up the sorter, config tabs and equipped
 * slots, then requests the item list. Inventory-changed and refresh-pets events, sort changes and
 * filter toggles repeat that request. Items come back through an asynchronous callback, which
 * stores them and rebuilds the grid; its cells are made from the slot prefab and filled through
 * the grid's delegates. The selected configuration is static, so it is shared across instances and
 * kept between enables.
 */
using UnityEngine;

namespace Questland
{
	public class QLPetsInventoryBehaviour : ExtendedMonoBehaviour
	{
		#region Public Static Properties


		/// <summary>
		/// The setter clamps into 1..4, so 0 becomes 1 and 7 becomes 4.
		/// </summary>
		public static int CurrentPetConfig
		{
			get
			{
				return _configNo;
			}

			set
			{
				_configNo = System.Math.Max(1, System.Math.Min(4, value));
			}
		}


		#endregion


		#region Public Methods


		protected override void Awake()
		{
			ListenToEvents(
					GameEventType.HeroInventoryChanged,
					GameEventType.RefreshPets
				);

			// These are added once here and removed in OnDestroy, not OnDisable, so the grid
			// callbacks stay attached while the object is only disabled.
			_gridWithPets.OnUpdateGridItemDelegate += OnUpdateGridItemDelegate;
			_gridWithPets.OnGridItemCreateDelegate += OnCreateGridItemDelegate;

			base.Awake();
		}


		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
				case GameEventType.RefreshPets:
					SetupCurrentItems();
					SortFilterAndSetupGridItems();
					break;
			}

			base.OnGameEvent(gameEvent);
		}


		private void OnDestroy()
		{
			_gridWithPets.OnUpdateGridItemDelegate -= OnUpdateGridItemDelegate;
			_gridWithPets.OnGridItemCreateDelegate -= OnCreateGridItemDelegate;
		}


		protected override void OnEnable()
		{
			base.OnEnable();

			_currentItems = null;
			QLInventoryPetSlotBehaviour.SetSelectionState(GearItem.EquipSlot.Unknown, true);

			PetConfigs currentConfigs = GameMaster.Hero.PetConfigs;
			if (currentConfigs == null)
			{
				GLog.Warning("Pet Configs are null");
			}
			// This is added on every enable and removed in OnDisable, so only one handler is
			// attached while the screen is active.
			_sorter.OnSortChanged += OnSortChanged;

			LoadFilter();
			SetupSorter();
			SetupConfigButtons();
			SetupCurrentItems();
			SortFilterAndSetupGridItems();
		}


		private void SetupCurrentItems()
		{
			for (int i = 0, size = _equipedEquippedPets.Length; i < size; i++)
			{
				QLEquippedPetSlotBehaviour slot = _equipedEquippedPets[i];

				slot.Setup(CurrentPetConfig, true);
			}
		}


		protected override void OnDisable()
		{
			_sorter.OnSortChanged -= OnSortChanged;
			QLInventoryPetSlotBehaviour.SetSelectionState(GearItem.EquipSlot.Unknown, true);

			base.OnDisable();
		}


		private void OnSortChanged(InventorySort sort)
		{
			// This returns early when the reported sort matches the applied one. Otherwise it
			// stores the sorter's current type, not the argument, and refreshes the grid.
			if (_sortType == sort)
			{
				return;
			}

			_sortType = _sorter.CurrentSortType;

			SortFilterAndSetupGridItems();
		}


		private void LoadFilter()
		{
			if (_filter == null)
			{
				// This uses the saved parts filter or a new one. The category is forced to Pets
				// afterwards, since a saved filter may hold another category. It loads only once
				// per instance, and later enables reuse it.
				_filter = GameplaySettings.PartsFilter.Get() ?? new ItemFilter
				{
					FilterCategory = ItemFilterCategory.Pets
				};

				_filter.FilterCategory = ItemFilterCategory.Pets;
			}

			_filterEditor.SetFilter(_filter);
		}


		private void SortFilterAndSetupGridItems()
		{
			// The grid is rebuilt only when this callback fires. The filter is applied only while
			// the enable switch is on.
			GameMaster.World.Hero.Gear.GetInventoryItemsByTypeAsync(InventoryType.Pets, _sortType, delegate(System.Collections.Generic.List<GearItem> currentItems)
			{
				if (_isFilterEnabled.Value)
					currentItems = _filter.Filter(currentItems);

				_currentItems = currentItems;

				if (_currentItems == null)
				{
					GLog.Warning("_currentItems are null in pets");
				}

				SetupInventoryItems();
			});
			
		}


		private void SetupInventoryItems()
		{
			// A null list clears the grid instead of leaving stale cells.
			if (_currentItems == null)
			{
				_gridWithPets.RemoveAllGridItems();
				_gridWithPets.Reposition(false);
				return;
			}

			_gridWithPets.AddGridItems(_currentItems, true);
			_gridWithPets.Reposition(false);
		}


		private void SetupSorter()
		{
			_sorter.SetSortingCategory(SortItemsCategory.Pet);
			_sorter.CurrentSortType = InventorySort.Rarity;
		}


		private MonoBehaviour OnCreateGridItemDelegate()
		{
			return CreateSlot();
		}


		private QLInventoryPetSlotBehaviour CreateSlot()
		{
			// New cells are parented under the grid's transform and keep their world position.
			return Instantiate(_inventoryPetSlotPrefab, _gridWithPets.transform, true);
		}


		private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
		{
			var comp = behaviour as QLInventoryPetSlotBehaviour;
			// Cells that are not pet slots are skipped.
			if (comp == null)
				return;

			comp.Setup(item as GearItem);
		}


		public void OnClickOnOffFilterVisibility()
		{
			// When shown, the editor gets the whole unsorted pets list. When hidden, it is emptied
			// and the grid is refreshed.
			_showFilter.SetValue(!_showFilter.Value, false);

			if (_showFilter.Value)
			{
				GameMaster.Hero.Gear.GetInventoryItemsByTypeAsync(InventoryType.Pets, InventorySort.None, delegate(System.Collections.Generic.List<GearItem> parts)
				{
					_filterEditor.SetItems(parts);
				});
			}
			else
			{
				_filterEditor.SetItems(null);

				SortFilterAndSetupGridItems();
			}
		}


		public void OnClickOnOffFilter()
		{
			_isFilterEnabled.SetValue(!_isFilterEnabled.Value, false);

			SortFilterAndSetupGridItems();
		}


		public void OnClickNextConfig()
		{
			// There is no wrap-around: Next on 4 yields 4 again, which OnClickChangeConfigBtn
			// ignores as unchanged.
			int newValue = CurrentPetConfig + 1;
			newValue = System.Math.Max(1, System.Math.Min(4, newValue));

			OnClickChangeConfigBtn(newValue);
		}


		public void OnClickPrevConfig()
		{
			int newValue = CurrentPetConfig - 1;
			newValue = System.Math.Max(1, System.Math.Min(4, newValue));

			OnClickChangeConfigBtn(newValue);
		}

		public void OnClickChangeConfigBtn(int configNumber)
		{
			// Out-of-range numbers are logged and ignored, not clamped.
			if (configNumber < 1 || configNumber > 4)
			{
				GLog.Warning("config number is out of range, from possible numbers");
				return;
			}

			if (CurrentPetConfig == configNumber)
				return;

			// After the new config is stored, the equipped slots and tabs are redrawn and
			// PetConfigChanged is raised for other listeners.
			CurrentPetConfig = configNumber;

			SetupCurrentItems();
			SetupConfigButtons();

			GameMaster.Events.Rise(GameEventType.PetConfigChanged);
		}



		#endregion


		#region Private Methods

		private void SetupConfigButtons()
		{
			for (int i = 0, size = _configButtons.Length; i < size; i++)
			{
				QLInventoryPetTabButtonBehaviour tabButton = _configButtons[i];
				// Each tab gets the current config and OnClick, which forwards the tab's number to
				// OnClickChangeConfigBtn.
				tabButton.Setup(CurrentPetConfig, OnClick);
			}
		}

		#endregion

		private void OnClick(int configNo)
		{
			OnClickChangeConfigBtn(configNo);
		}

		#region Private Members

		[SerializeField]
		private QLLoopGrid _gridWithPets;

		[SerializeField]
		private QLInventoryPetSlotBehaviour _inventoryPetSlotPrefab;

		[SerializeField]
		private QLEquippedPetSlotBehaviour[] _equipedEquippedPets;

		[Space]
		[SerializeField]
		private QlSortItemsBehaviour _sorter;

		[SerializeField]
		private FilterEditionPrefabBehaviour _filterEditor;

		[Space]
		[SerializeField]
		private SwitchBehaviour _isFilterEnabled;

		[SerializeField]
		private SwitchBehaviour _showFilter;

		[Space]
		[SerializeField]
		private QLInventoryPetTabButtonBehaviour[] _configButtons;

		private static int _configNo = 1;

		private System.Collections.Generic.List<GearItem> _currentItems;
		private ItemFilter _filter;
		/// <summary>
		/// This keeps its default until OnSortChanged assigns it. SetupSorter sets the sorter to
		/// Rarity but does not set this field.
		/// </summary>
		private InventorySort _sortType;

		#endregion
	}
}
