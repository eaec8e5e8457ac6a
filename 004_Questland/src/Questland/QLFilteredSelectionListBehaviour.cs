/*
 * Adds an optional item filter, a sorter and several UI indicators to the base selection list.
 * SetupList runs the base setup, stores the filter, configures the sorter, filter slots, switches,
 * info panel, scroll size and selected count, then subscribes to filter changes and reloads. The
 * overrides for shown items, items placed last and sort type feed each reload. The filter on/off
 * state is a static field, so every instance shares it and it survives between openings. The
 * button handlers toggle or save the filter and then reload the list.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLFilteredSelectionListBehaviour : QLSelectionListBehaviour
    {
        private const string FORMAT_AMOUNT_OF_SELECTED_ITEMS = "{0}/{1}";
        protected const string NOT_SELECTABLE_ITEM_ALERT_TAG = "I_FILTER_POPUP_ALERT_NOT_SELECTABLE_ITEM_CLICKED";
        
        [Header("Filtered exclusives ")]
        [SerializeField]
        private SwitchBehaviour _onOffFilterSwitch;
        [SerializeField]
        private SwitchBehaviour _filterSwitch;
        [SerializeField]
        private List<QLFilteredInventoryPopupFilterSlot> _slots;
        [SerializeField]
        private TMPro.TextMeshProUGUI _availableItemsText;
        [SerializeField]
        private QlSortItemsBehaviour _sorter;
        [SerializeField]
        private GameObject _filterInfo;
        [SerializeField]
        private TMPro.TextMeshProUGUI _amountOfSelectedItems;
        [SerializeField]
        private RectTransform _multiSelectAvailableInfoPanel;
        [SerializeField]
        private RectTransform _scrollViewRectTransform;

        private float? _initiasScrollViewBottomAnchorPosition;

        private IItemFilter _filter;
        /// <summary>
        /// Static, so enabling or disabling the filter in one list carries over to every other
        /// instance and to later openings.
        /// </summary>
        private static bool _isFilterEnabled;

        private bool IsFilterEnabled
        {
            get => _isFilterEnabled;
            // Writes the shared flag and mirrors it on the on/off switch in one step, so the two
            // cannot diverge through this setter.
            set => _onOffFilterSwitch.Value = _isFilterEnabled = value;
        }
        
        public void SetupList(Config config, IItemFilter filter)
        {
            // The base setup runs first; the steps below read _config and the stored filter.
            SetupList(config);
            _filter = filter;
            // Must follow the _filter assignment because it reads _filter.FilterCategory.
            SetupSorter();
            _sorter.OnSortChanged = OnSortChanged;
            SetupFilterSlots();
            SetupFilterSwitch();
            SetupFiltersView();
            SetupFilterInfo();
            SetupMultiSelectOptionInfo();
            SetupSizeOfScroll();
            RefreshSelectedItemsAmount();
            if (_filter != null)
                _filter.AddOnItemFilterChangedListener(OnFilterChanged);
            
            // Reloads last, after the sort type and filter state that the overrides read are in
            // place.
            ReloadItems(true);
        }

        /// <summary>
        /// The info object is visible only while filtering is on and _filterSwitch is off.
        /// </summary>
        private void SetupFilterInfo() => _filterInfo.ChangeActive(IsFilterEnabled && !_filterSwitch.Value);

        private void SetupSorter()
        {
            // The sorter is hidden with no filter, no config or sorting turned off, and also for
            // any category other than Orbs, Parts or Wearable.
            if(_filter == null || _config == null || !_config.IsSortingEnabled)
            {
                _sorter.gameObject.Deactivate();
                return;
            }
            
            _sorter.gameObject.Activate();
            switch (_filter.FilterCategory)
            {
                case ItemFilterCategory.Orbs:
                    _sorter.SetSortingCategory(SortItemsCategory.Orb);
                    break;
                case ItemFilterCategory.Parts:
                    _sorter.SetSortingCategory(SortItemsCategory.Part);
                    break;
                case ItemFilterCategory.Wearable:
                    _sorter.SetSortingCategory(SortItemsCategory.Wearable);
                    break;
                default:
                    _sorter.gameObject.Deactivate();
                    return;
            }
        }

        private void OnSortChanged(InventorySort sort) => ReloadItems(true);

        private void SetupFiltersView() => _filterSwitch.Value = false;

        private void SetupFilterSwitch() => _onOffFilterSwitch.Value = IsFilterEnabled;

        private void SetupFilterSlots()
        {
            // With no filter every slot is hidden; otherwise each slot is set up and shown only if
            // the filter's active requirements include its type.
            for (int i = 0, count = _slots.Count; i < count; i++)
            {
                var slot = _slots[i];
                if (_filter == null)
                {
                    slot.gameObject.Deactivate();
                    continue;
                }
                
                slot.Setup(_filter);
                slot.gameObject.ChangeActive(_filter.CurrentAcitveRequirements().HasType(slot.Type));
            }
        }

        protected override InventorySort GetCurrentSortType()
        {
            // A forced sort applies only when sorting is disabled and the forced type is not None;
            // otherwise the sorter's current type is used, even when the sorter object is hidden.
            if (_config != null && !_config.IsSortingEnabled && _config.ForcedSortingType != InventorySort.None)
                return _config.ForcedSortingType;
            return _sorter.CurrentSortType;
        }

        protected override HashSet<long> GetItemsToShow()
        {
            if (_filter != null && IsFilterEnabled)
            {
                // Returns the filtered subset when a filter exists and filtering is on; otherwise
                // it returns the full ItemsToChoose set.
                return _filter.Filter(_config.ItemsToChoose);
            }
            
            return _config.ItemsToChoose;
        }
        
        protected override HashSet<long> GetItemsToShowAtLastsPositions()
        {
            if (_filter != null && IsFilterEnabled)
                return null;
            return _config.ItemsNotActive;
        }

        private void OnFilterChanged() => SetupAvailableItemsCount();

        private void SetupAvailableItemsCount()
        {
            if (_filter == null)
            {
                _availableItemsText.text = string.Empty;
                return;
            }
            
            // Counts through the filter whether or not filtering is enabled, so the text shows how
            // many items the current settings would match; a null result shows 0.
            var items = _filter.Filter(_config.ItemsToChoose);

            if (items == null)
                _availableItemsText.text = Lexicon.GetByTextTag("I_AVAILABLE_ITEMS", 0);
            else
                _availableItemsText.text = Lexicon.GetByTextTag("I_AVAILABLE_ITEMS", items.Count);
        }

        private void SetupMultiSelectOptionInfo()
        {
            if (_config == null)
            {
                _multiSelectAvailableInfoPanel.gameObject.Deactivate();
                return;
            }
            
            // The multi-select info panel appears only when more than one item can be selected.
            _multiSelectAvailableInfoPanel.gameObject.ChangeActive(_config.HowManyCanBeSelected > 1);
        }

        private void SetupSizeOfScroll()
        {
            // The original bottom offset is recorded on the first call only, so later calls start
            // from it instead of stacking. For example, with an original y of 20 and a 60-high
            // panel, multi-select gives 80, and a later single-select setup restores 20.
            _initiasScrollViewBottomAnchorPosition ??= _scrollViewRectTransform.offsetMin.y;
            Vector2 offsetMin = new Vector2(_scrollViewRectTransform.offsetMin.x, _initiasScrollViewBottomAnchorPosition.Value);

            if (_config == null || _config.HowManyCanBeSelected <= 1)
            {
                _scrollViewRectTransform.offsetMin = offsetMin;
                return;
            }
            
            offsetMin.y += _multiSelectAvailableInfoPanel.sizeDelta.y;
            _scrollViewRectTransform.offsetMin = offsetMin;
        }

        private void RefreshSelectedItemsAmount()
        {
            if (_config == null)
            {
                _amountOfSelectedItems.text = string.Empty;
                return;
            }

            // Shows the selected count over the limit, for example "2/5"; a null SelectedItems
            // counts as 0.
            _amountOfSelectedItems.text = string.Format(FORMAT_AMOUNT_OF_SELECTED_ITEMS, _config.SelectedItems != null ? _config.SelectedItems.Count : 0, _config.HowManyCanBeSelected);
        }

        public void OnClickOnOffFilter()
        {
            IsFilterEnabled = !IsFilterEnabled;
            SetupFilterInfo();
            ReloadItems(true);
        }

        /// <summary>
        /// Turns filtering on, then reuses the window toggle, which saves the filter data and
        /// reloads the list with the filter applied.
        /// </summary>
        public void OnClickSave()
        {
            IsFilterEnabled = true;
            OnClickShowHideFiltersWindow();
            SetupFilterInfo();
        }

        public void OnClickShowHideFiltersWindow()
        {
            // Toggles the filters window, saves the filter data, reloads the list, then refreshes
            // the available count and the info object.
            _filterSwitch.Value = !_filterSwitch.Value;
            _filter?.SaveData();
            ReloadItems(true);
            SetupAvailableItemsCount();
            SetupFilterInfo();
        }

        public void OnClickClear()
        {
            if (_filter == null)
                return;
            
            _filter.Clear();
            ReloadItems(true);
            // Slot setup runs again so slot visibility matches the requirements left after
            // clearing.
            SetupFilterSlots();
        }

        /// <summary>
        /// Saves the filter and drops all of its change listeners; SetupList adds the listener
        /// again on the next setup.
        /// </summary>
        protected void OnDisable()
        {
            if (_filter == null)
                return;
            
            _filter.SaveData();
            _filter.RemoveAllOnItemFilterChangedListeners();
        }

        protected override void OnMultiSelectionChanged()
        {
            // The count text is updated before the base handler runs.
            RefreshSelectedItemsAmount();
            base.OnMultiSelectionChanged();
        }

        protected override HashSet<long> GetItemsToShowOnFirstPositions()
        {
            // While the ChallengeCraft tutorial is active, the tutorial's item ids are placed
            // first instead of the base selection.
            if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.ChallengeCraft))
            {
                return TutorialChallengeCraft.GetSavageFootwrapsIds();
            }

            return base.GetItemsToShowOnFirstPositions();
        }
    }
}
