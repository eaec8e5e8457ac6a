/*
 * Lists the hero's Schemes inventory (parts) in a recycled grid, narrowed by an equip-slot tab, a
 * saved user filter and a new-only option. The list is ordered by the chosen sort, with craftable
 * parts first. Every change of tab, sort, filter or inventory calls Setup, which clears the state,
 * fetches items asynchronously and rebuilds _currentParts and the grid inside the callback. Grid
 * slots are created and refreshed through delegates registered in Awake, and each slot receives
 * GetCurrentParts, so it reads whatever list the latest Setup produced. The filter is loaded from
 * GameplaySettings on enable and written back on save and disable, always with the Parts category.
 */
using System;
using System.Collections.Generic;

using Tornelia.Stone.Extensions;

using UnityEngine;

namespace Questland
{
    public class QLNewPartsInventoryPanelBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private NewPartsInventoryPanelSlot _slotPrefab;

        [SerializeField]
        private QLLoopGrid _grid;

        [SerializeField]
        private SwitchBehaviour _isFilterEnabled;

        [SerializeField]
        private SwitchBehaviour _showFilter;

        [SerializeField]
        private SwitchBehaviour _isFilterVisible;

        [SerializeField]
        private TabMenuBehaviour _tabMenu;

        [SerializeField]
        private QlSortItemsBehaviour _sorter;

        [SerializeField]
        private FilterEditionPrefabBehaviour _filterEditor;

        [SerializeField]
        private ScrollRectSnap _snapOnTab;

        /// <summary>
        /// Empty-state switches: this one is on when nothing is listed with the filter off, the
        /// next when nothing is listed with the filter on; Setup turns both off before fetching.
        /// </summary>
        [SerializeField]
        private SwitchBehaviour _isEmptyNoFilter;
        [SerializeField]
        private SwitchBehaviour _isEmptyWithFilter;
        
        [SerializeField]
        private SwitchBehaviour _newPartsToggle;

        /// <summary>
        /// User filter, created once per instance by LoadFilter and shared with the filter editor.
        /// </summary>
        private ItemFilter _filter;

        private InventorySort _sortType;
        /// <summary>
        /// Result of the last completed Setup callback; it is null while a fetch is pending, so
        /// MarkPartsAsViewed does nothing then.
        /// </summary>
        private List<GearItem> _currentParts;

        private bool _showOnlyNewParts;

        /// <summary>
        /// Menu ids 1 to 9 select an equip slot. Any other id, including tab 0 chosen on enable,
        /// has no entry and leaves parts unfiltered by slot.
        /// </summary>
        private readonly Dictionary<int, GearItem.EquipSlot> _tabIdToEquipSlot = new Dictionary<int, GearItem.EquipSlot>
        {
            { 1, GearItem.EquipSlot.MainHand },
            { 2, GearItem.EquipSlot.OffHand },
            { 3, GearItem.EquipSlot.Head },
            { 4, GearItem.EquipSlot.Chest },
            { 5, GearItem.EquipSlot.Hands },
            { 6, GearItem.EquipSlot.Legs },
            { 7, GearItem.EquipSlot.Amulet },
            { 8, GearItem.EquipSlot.Ring },
            { 9, GearItem.EquipSlot.Talisman },
        };

        /// <summary>
        /// In Setup this only narrows the list when the filter is also enabled.
        /// </summary>
        public bool ShowOnlyNewParts
        {
            get
            {
                return _showOnlyNewParts;
            }
            set
            {
                _showOnlyNewParts = value;
            }
        }

        /// <summary>
        /// True only when the filter is both available (visible) and switched on.
        /// </summary>
        private bool IsFilterEnabled 
        { 
            get
            {
                return _isFilterVisible.Value && _isFilterEnabled.Value;
            }
        }

        /// <summary>
        /// Registers the grid, tab, editor and sorter callbacks. OnDestroy removes exactly these,
        /// so they stay attached across disable and enable.
        /// </summary>
        protected override void Awake()
        {
            _grid.OnGridItemCreateDelegate += CreateSlot;
            _grid.OnUpdateGridItemDelegate += OnUpdateGridItem;

            _tabMenu.OnTabChanged += OnTabChanged;

            _filterEditor.OnSaved += OnFilterSaved;
            _sorter.OnSortChanged += OnSortChanged;

            ListenToEvents
            (
                GameEventType.HeroPanelInventoryViewed,
                GameEventType.HeroInventoryChanged
            );

            base.Awake();
        }

        /// <summary>
        /// After the editor saves, the filter is persisted, the editor is closed, filtering is
        /// switched on and the list is rebuilt.
        /// </summary>
        private void OnFilterSaved()
        {
            SaveFilter();
            _showFilter.SetValue(false);
            _isFilterEnabled.SetValue(true);
            Setup();
        }

        /// <summary>
        /// Grid refresh callback. It logs and skips when the slot is missing or is not a
        /// NewPartsInventoryPanelSlot. The item goes through an as-cast, so anything other than a
        /// GearItem arrives as null.
        /// </summary>
        private void OnUpdateGridItem(object item, MonoBehaviour behaviour, int slotindex)
        {
            if (behaviour == null)
            {
                GLog.Warning("behaviour is null");
                return;
            }

            var slot = behaviour as NewPartsInventoryPanelSlot;

            if (slot == null)
            {
                GLog.Warning(" the behaviour cannot be casted to new parts inventory slot");
                return;
            }

            slot.Setup(item as GearItem, GetCurrentParts);
        }

        private List<GearItem> GetCurrentParts()
        {
            return _currentParts;
        }

        /// <summary>
        /// The third Instantiate argument keeps the new slot's world position when it is parented
        /// under the grid.
        /// </summary>
        private MonoBehaviour CreateSlot()
        {
            return Instantiate(_slotPrefab, _grid.transform, true);
        }

        /// <summary>
        /// Viewing any non-Schemes inventory in the hero panel closes the filter panel, and every
        /// view event also records merge-ready parts as seen. An inventory change rebuilds the
        /// list.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroPanelInventoryViewed:
                    var para = gameEvent.Parameter;
                    if (para is InventoryType)
                    {
                        var inv = (InventoryType)para;

                        if (inv != InventoryType.Schemes)
                        {
                            _showFilter.SetValue(false);
                        }
                    }
                    MarkPartsAsViewed();
                    break;
                case GameEventType.HeroInventoryChanged:
                    
                    Setup();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// For each listed part whose Amount reaches PartsRequiredCount and whose ID is not yet in
        /// MergeReadyParts, adds the ID there and marks it seen in the item store. For example,
        /// Amount 10 of 10 qualifies, while 9 of 10 does not.
        /// </summary>
        private void MarkPartsAsViewed()
        {
            if (_currentParts != null)
            {
                for (int i = 0, len = _currentParts.Count; i < len; i++)
                {
                    var item = _currentParts[i];

                    if (item.Amount >= item.PartsRequiredCount
                        && !GameplaySettings.MergeReadyParts.Get().Contains(item.ID))
                    {
                        var partID = item.ID;

                        GameplaySettings.MergeReadyParts.Modify(parts =>
                        {
                            parts.AddUnique(partID);
                            return parts;
                        });

                        GameMaster.World.Items.MarkPartsSeen(partID);
                    }
                }
            }
        }

        /// <summary>
        /// Each enable resets to tab 0 and page 0 without animation and sets the sort to Rarity for
        /// parts. The sort used is read back from the sorter. It then loads the filter and builds
        /// the list.
        /// </summary>
        protected override void OnEnable()
        {
            _tabMenu.SetCurrentTab(0, false, true, false, false);
            _snapOnTab.Snap(0, false);

            _sorter.CurrentSortType = InventorySort.Rarity;
            _sorter.SetSortingCategory(SortItemsCategory.Part);
            _sortType = _sorter.CurrentSortType;

            LoadFilter();
            Setup();

            base.OnEnable();
        }

        private void OnSortChanged(InventorySort sort)
        {
            _sortType = sort;
            Setup();
        }

        /// <summary>
        /// Persists the filter with its category forced to Parts, and does nothing until LoadFilter
        /// has created one.
        /// </summary>
        private void SaveFilter()
        {
            if (_filter != null)
            {
                _filter.FilterCategory = ItemFilterCategory.Parts;
                GameplaySettings.PartsFilter.Set(_filter);
            }
        }

        /// <summary>
        /// Returns early when GameMaster has no instance or the enabled flag is false, and
        /// base.OnDisable is skipped in that case too. Otherwise it drops the filter's change
        /// listeners and persists it.
        /// </summary>
        protected override void OnDisable()
        {
            if (!GameMaster.IsInstanceCreated() || !enabled)
            {
                return;
            }

            if (_filter != null)
            {
                _filter.RemoveAllOnItemFilterChangedListeners();
            }

            SaveFilter();

            base.OnDisable();
        }

        private void OnDestroy()
        {
            _grid.OnGridItemCreateDelegate -= CreateSlot;
            _grid.OnUpdateGridItemDelegate -= OnUpdateGridItem;

            _tabMenu.OnTabChanged -= OnTabChanged;

            _filterEditor.OnSaved -= OnFilterSaved;
            _sorter.OnSortChanged -= OnSortChanged;
        }

        /// <summary>
        /// The first call takes the stored filter, or a new Parts filter, and forces the Parts
        /// category even on a stored one. Later calls keep the in-memory filter. The editor is
        /// pointed at it every time.
        /// </summary>
        private void LoadFilter()
        {
            if (_filter == null)
            {
                _filter = GameplaySettings.PartsFilter.Get() ?? new ItemFilter
                {
                    FilterCategory = ItemFilterCategory.Parts
                };

                _filter.FilterCategory = ItemFilterCategory.Parts;
            }

            _filterEditor.SetFilter(_filter);
        }

        /// <summary>
        /// Forces the filter to visible, clears the list and the empty states, then requests
        /// Schemes items with the current sort. The callback applies its steps in order and then
        /// fills the grid.
        /// </summary>
        private void Setup()
        {
            _isFilterVisible.SetValue(true, true);
            _currentParts = null;
            _isEmptyNoFilter.SetValue(false);
            _isEmptyWithFilter.SetValue(false);
            GameMaster.Hero.Gear.GetInventoryItemsByTypeAsync
                (InventoryType.Schemes, _sortType, parts =>
                {
                    if (_sortType == InventorySort.PartsAmount)
                    {
                        // The reversal happens before craftable parts are lifted, so craftable
                        // entries end up on top under every sort.
                        parts.Reverse();
                    }

                    parts = MoveCraftableOnTop(parts);

                    if (IsFilterEnabled && ShowOnlyNewParts)
                    {
                        parts = GetOnlyNewParts(parts);
                    }

                    if (IsFilterEnabled)
                    {
                        parts = _filter.Filter(parts);
                    }

                    GearItem.EquipSlot equipSlot;

                    if (_tabIdToEquipSlot.TryGetValue(_tabMenu.CurrentTabId, out equipSlot)) 
                    {
                        var typeFilter = new ItemFilter
                        {
                            FilterCategory = ItemFilterCategory.Parts
                        };

                        typeFilter.AddRequiredEquipSlot(equipSlot);

                        parts = typeFilter.Filter(parts);
                    }

                    // _currentParts is a copy, so it does not change with the list handed to the
                    // grid.
                    _currentParts = new List<GearItem>(parts);

                    // For example, zero parts with the filter on sets only the with-filter empty
                    // state.
                    _isEmptyNoFilter.SetValue(_currentParts.Count <= 0 && !IsFilterEnabled, true);
                    
                    _isEmptyWithFilter.SetValue(_currentParts.Count <= 0 && IsFilterEnabled, true);

                    _grid.AddGridItems(parts, true);
                    _grid.Reposition(false);
                });
        }

        /// <summary>
        /// Removes entries in place, iterating backwards so RemoveAt never shifts entries still to
        /// be visited. It returns the same list, or null when given null.
        /// </summary>
        private List<GearItem> GetOnlyNewParts(List<GearItem> items)
        {

            if (items == null)
            {
                return items;
            }
            for (int j = items.Count - 1; j >= 0; j--)
            {
                var item = items[j];

                if (!BadgeActions.IsPartNew(item, false))
                {
                    items.RemoveAt(j);
                }
            }
            return items;
        }

        /// <summary>
        /// Rebuilds for the new slot and snaps the tab strip, using the menu id as the snap index.
        /// </summary>
        private void OnTabChanged()
        {
            Setup();

            if (_snapOnTab != null)
            {
                _snapOnTab.Snap(_tabMenu.CurrentTabId, false);
            }
        }

        /// <summary>
        /// Sets the new-only flag and its toggle, then gives the filter editor all Schemes items by
        /// rarity, narrowed to new parts when the flag is on. The grid is not rebuilt here.
        /// </summary>
        public void OnClickShowOnlyNewParts(bool enable)
        {
            ShowOnlyNewParts = enable;

            _newPartsToggle.Value = ShowOnlyNewParts;

            GameMaster.Hero.Gear.GetInventoryItemsByTypeAsync
                (InventoryType.Schemes, InventorySort.Rarity, parts =>
                {
                    if (ShowOnlyNewParts)
                    {
                        parts = GetOnlyNewParts(parts);
                    }

                    _filterEditor.SetItems(parts);
                });
        }

        public void OnClickToggleOnlyNewParts()
        {
            ShowOnlyNewParts = !ShowOnlyNewParts;

            OnClickShowOnlyNewParts(ShowOnlyNewParts);
        }

        public void OnFilterChanged()
        {
            Setup();
        }

        /// <summary>
        /// Flips filtering on or off and rebuilds the list.
        /// </summary>
        public void OnClickOnOffFilter()
        {
            _isFilterEnabled.SetValue(!_isFilterEnabled.Value);
            Setup();
        }

        /// <summary>
        /// Shows an alert instead when the filter is unavailable. Opening the filter panel feeds
        /// the editor items narrowed the same way as the grid (new-only under an enabled filter,
        /// current equip slot), without the user filter. Closing the panel clears the editor's
        /// items and rebuilds the grid.
        /// </summary>
        public void OnClickOnOffFilterVisibility()
        {
            if (!_isFilterVisible.Value)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_FILTERS_NOT_AVAILABLE_IN_PART_TYPE");
                return;
            }

            _showFilter.SetValue(!_showFilter.Value);
            
            if (_showFilter.Value)
            {
                GameMaster.Hero.Gear.GetInventoryItemsByTypeAsync
                    (InventoryType.Schemes, InventorySort.Rarity, parts =>
                    {
                        if (IsFilterEnabled && ShowOnlyNewParts)
                        {
                            parts = GetOnlyNewParts(parts);
                        }

                        GearItem.EquipSlot equipSlot;

                        if (_tabIdToEquipSlot.TryGetValue(_tabMenu.CurrentTabId, out equipSlot))
                        {
                            var typeFilter = new ItemFilter
                            {
                                FilterCategory = ItemFilterCategory.Parts
                            };

                            typeFilter.AddRequiredEquipSlot(equipSlot);

                            parts = typeFilter.Filter(parts);
                        }

                        _filterEditor.SetItems(parts);
                    });
                
                return;
            }

            _filterEditor.SetItems(null);
            Setup();
        }

        /// <summary>
        /// Stable partition into a new list. Craftable items (Amount at least PartsRequiredCount)
        /// are inserted at a growing front index and the rest are appended, so each group keeps its
        /// order. For example, [A 3/5, B 5/5, C 1/5, D 6/5] becomes [B, D, A, C].
        /// </summary>
        private List<GearItem> MoveCraftableOnTop(IList<GearItem> items)
        {
            var list = new List<GearItem>();

            int index = 0;
            for(int i = 0; i < items.Count; i++)
            {
                if(items[i].Amount >= items[i].PartsRequiredCount)
                {
                    list.Insert(index++, items[i]);
                }
                else
                {
                    list.Add(items[i]);
                }
            }

            return list;
        }
    }
}
