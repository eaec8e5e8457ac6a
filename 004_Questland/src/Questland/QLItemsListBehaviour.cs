/*
 * Fills a QLLoopGrid with gear items and shows empty placeholder slots up to the hero's inventory
 * capacity, while tracking which item IDs are selected in single or multi selection mode. Awake
 * subscribes to game events and hooks the grid's create and bind delegates. OnEnable schedules the
 * first fill two frames later, and inventory changes, sort changes and state changes rebuild the
 * grid through SetInventoryItems. The grid calls OnUpdateGridItem to bind each item, or null, to a
 * slot and restores its selection from SelectedItems. Subclasses react through the empty virtual
 * hooks and can choose the items by overriding GetItemsToShow.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemsListBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private bool _showPrices;
        /// <summary>
        /// When true, the grid is padded with null entries up to the hero's maximum inventory size.
        /// </summary>
        [SerializeField] private bool _useMaxInventorySize = true;
        /// <summary>
        /// Applied after sorting by reversing the returned list in place.
        /// </summary>
        [SerializeField] private bool _reverseSort;
        /// <summary>
        /// When true, toggling depends on the sending icon's IsSelected rather than on whether the
        /// ID is already listed, so items that share an ID can each be selected and each adds its
        /// own entry.
        /// </summary>
        [SerializeField] private bool _allowSameIdentifiers;
        [SerializeField] private QLLoopGrid _grid;
        [SerializeField] private GameObject _itemPrefab;
        [SerializeField] private ScrollRect _scrollView;
        /// <summary>
        /// Starts as SingleSelection, the enum's zero value.
        /// </summary>
        protected InventoryState CurrentState;
        protected enum InventoryState
        {
            SingleSelection,
            MutliSelection
        }

        protected List<GearItem> AllItems = new List<GearItem>();
        /// <summary>
        /// Selected item IDs; it is cleared on state change, in OnDisable and in
        /// ClearSelectedItems.
        /// </summary>
        protected readonly List<long> SelectedItems = new List<long>();

        private InventorySort _currentSortType;

        #region Public

        public void ChangeState()
        {
            // Comparing with 0 tests for SingleSelection, so each call switches to the other mode.
            SetState(CurrentState == 0 ? InventoryState.MutliSelection : InventoryState.SingleSelection);
        }

        public void ChangeSort(string sortTypeName)
        {
            // Names that match no InventorySort value fall back to Rarity; the subclass is told
            // about the sort before the grid is rebuilt.
            _currentSortType = GetSortTypeFromName(sortTypeName);
            SortTypeChanged(_currentSortType);
            SetInventoryItems(true);
        }

        public int GetChildsCount()
        {
            return _grid.transform.childCount;
        }

        #endregion

        #region Private

        #region Override MonoBehaviour Methods

        protected override void Awake()
        {
            ListenToEvents(new[]
                           {
                               GameEventType.HeroStatsChanged,
                               GameEventType.HeroInventoryChanged,
                               GameEventType.ItemSelected,
                               GameEventType.ItemAddedToSelection,
                               GameEventType.ShowItemInfo
                           });
            // The grid calls the first delegate to build a slot and the second to bind an item, or
            // null, to an existing slot.
            _grid.OnGridItemCreateDelegate = OnGridItemCreate;
            _grid.OnUpdateGridItemDelegate = OnUpdateGridItem;
            base.Awake();
        }

        protected override void OnEnable()
        {
            // Do have to do it with delay because otherwise,
            // in some cases current active scene would not be set and icons getter would return null
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () => SetInventoryItems(false), this));
            // The sort notification runs at once, while the item fill waits for the delayed job.
            SortTypeChanged(_currentSortType);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            // When GameMaster no longer exists, slot removal and base.OnDisable are both skipped.
            if (GameMaster.IsInstanceCreated() == false)
            {
                return;
            }
            // enabled is still true when OnDisable runs because the GameObject was deactivated, so
            // slots and selection are dropped only in that case and kept when the component itself
            // is disabled.
            if (enabled)
            {
                RemoveSlots();

                SelectedItems.Clear();
            }
            base.OnDisable();
        }

        #endregion

        #region Inventory Items

        private static InventorySort GetSortTypeFromName(string name)
        {
            Type type = typeof(InventorySort);
            string[] names = Enum.GetNames(type);
            // GetNames and GetValues list members in the same order, so index i of one matches
            // index i of the other; the comparison is exact and case-sensitive.
            for (int i = 0, sortCount = names.Length; i < sortCount; ++i)
            {
                if (names[i] == name)
                {
                    return (InventorySort)Enum.GetValues(type).GetValue(i);
                }
            }
            return InventorySort.Rarity;
        }

        private MonoBehaviour OnGridItemCreate()
        {
            // Each slot is an item icon created under this transform with its background frame
            // turned on.
            QLItemIcon icon = ResourceLoader.CreateIcon(transform);
            icon.SetBackgroundFrame(true);
            return icon;
        }

        private void OnUpdateGridItem(object itemObject, MonoBehaviour slot, int slotIndex)
        {
            if (transform == null || transform.Destroyed())
            {
                return;
            }
            var item = itemObject as GearItem;
            var itemIcon = slot as QLItemIcon;

            if (itemIcon == null)
            {
                return;
            }
            // Icons are 108 units; a sell price appears only for a real item when prices are
            // enabled, and clicking the icon always goes through ItemAddedOrRemovedFromSelection,
            // whatever the current state.
            var config = new QLItemIcon.Config()
                         {
                             Item = item,
                             IconSize = 108,
                             Price = item != null && _showPrices ? new Currency(item.SellPrice, 0) : new Currency(0, 0),
                             EventType = GameEventType.Unknown,
                             OnItemSelected = id => ItemAddedOrRemovedFromSelection(id, itemIcon)
                         };

            if (item == null)
            {
                // Whether an empty slot looks like a glyph slot depends only on the first item, so
                // a mixed list takes the look of that item.
                if (AllItems != null && AllItems.Count > 0 && AllItems[0] != null)
                {
                    if (AllItems[0].Slot == GearItem.EquipSlot.Glyphs || AllItems[0].IsOrbEnhanceMatarial())
                    {
                        itemIcon.SetEmptyGlyphSlot();
                    }
                }
                    
            }
            itemIcon.Set(config);
            // Recomputed on every bind, so a slot shows the selection state of whatever item it
            // holds now; empty slots are never selected.
            itemIcon.IsSelected = item != null && SelectedItems != null && SelectedItems.Contains(item.ID);
        }

        #endregion

        #region Item interactions events

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            // Parameter and Sender are cast directly, so events for these types must carry a long
            // ID and, for selection, a QLItemIcon sender, or the cast throws.
            switch (gameEvent.Type)
            {
                case GameEventType.HeroInventoryChanged:
                    SetInventoryItems(repositionOnly: false);
                    break;

                case GameEventType.ItemSelected:
                    switch (CurrentState)
                    {
                        // In single mode the choice goes to the virtual hook and
                        // ItemAddedToSelection is ignored.
                        case InventoryState.SingleSelection:
                            SelectedSingleItem((long)gameEvent.Parameter);
                            break;

                        case InventoryState.MutliSelection:
                            ItemAddedOrRemovedFromSelection((long)gameEvent.Parameter, (QLItemIcon)gameEvent.Sender);
                            break;
                    }
                    break;
                
                case GameEventType.ItemAddedToSelection:
                    if (CurrentState == InventoryState.MutliSelection)
                    {
                        ItemAddedOrRemovedFromSelection((long)gameEvent.Parameter, (QLItemIcon)gameEvent.Sender);
                    }
                    break;
                
                case GameEventType.ShowItemInfo:
                    ShowItemInfo((long)gameEvent.Parameter);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void ItemAddedOrRemovedFromSelection(long itemId, QLItemIcon sender)
        {
            // Because && binds tighter than ||, with duplicates disallowed an ID that is already
            // listed is removed and any other ID is added; with duplicates allowed, a selected
            // sender is removed and anything else is added. List.Remove removes only the first
            // matching ID.
            if (SelectedItems.Contains(itemId) && _allowSameIdentifiers == false || sender != null && sender.IsSelected && _allowSameIdentifiers)
            {
                SelectedItems.Remove(itemId);
                if (sender == null)
                {
                    Log.Message(MessageType.Error, "selected item sender is null, cannot deselect item icon selection item id: " + itemId);
                }
                else
                {
                    sender.IsSelected = false;
                }
                RemovedItemFromSelection(itemId);
            }
            else
            {
                SelectedItems.Add(itemId);
                if (sender == null)
                {
                    Log.Message(MessageType.Error, "selected item sender is null, cannot select item icon, item id: " + itemId);
                }
                else
                {
                    sender.IsSelected = true;
                }
                AddedItemToSelection(itemId);
            }
        }

        #endregion

        protected void SetState(InventoryState state)
        {
            if (CurrentState == state)
            {
                Log.Message(MessageType.Info, $"Current Inventory state is the same.");
                return;
            }

            // Icons are not reset here directly; the rebuild below rebinds every slot and reads
            // the now-empty list.
            SelectedItems.Clear();
            CurrentState = state;

            SetInventoryItems(false);     
        }

        private void RemoveSlots()
        {
            _grid.RemoveAllGridItems();
        }

        #endregion

        protected void SetInventoryItems(bool repositionOnly = false)
        {
            // Event can come through after the UI is already being destroyed
            if (this == null || this.Destroyed())
            {
                return;
            }

            // This can be invoked on login, before the Hero is created.
            if (GameMaster.Hero == null)
            {
                return;
            }

            AllItems.Clear();
            RemoveSlots();
            // The old list is cleared and then replaced by the fresh result, and the optional
            // reverse below changes that new list in place.
            AllItems = GetItemsToShow();
            if (_reverseSort)
            {
                AllItems.Reverse();
            }

            int count = AllItems.Count;
            if (_useMaxInventorySize && AllItems.Count > 0)
            {
                // Example: 12 items with a capacity of 40 gives 40 slots, 28 of them null; 50
                // items with a capacity of 40 gives 50. Glyph lists are never padded, and the
                // inventory type is taken from the first item.
                count = Mathf.Max(AllItems.Count, GameMaster.Hero.Stats.MaxInventorySize(AllItems[0].GetInventoryType()));
                if (AllItems[0].GetInventoryType() == InventoryType.Glyphs)
                {
                    count = AllItems.Count;
                }
            }

            // The scroll position is reset now and again one frame later, after the rebuilt layout
            // has been applied.
            ResetScrollViewPosition();
            
            for (int i = 0; i < count; i++)
            {
                if (i < AllItems.Count)
                {
                    _grid.AddGridItem(AllItems[i]);
                }
                else if (i >= AllItems.Count)
                {
                    _grid.AddGridItem(null);
                }
            }

            // GO.SetActive is executed once per frame, so it has to be executed in the next frame
            _grid.SortedReposition();

            // Runs one frame later so OnItemsLoaded sees the repositioned grid, and it checks
            // first whether this object is already destroyed.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                                                              {
                                                                  // event can come through after ui is already being destroyed
                                                                  if (this == null || this.Destroyed())
                                                                  {
                                                                      return;
                                                                  }

                                                                  ResetScrollViewPosition();
                                                                  OnItemsLoaded();
                                                              }, this));
        }

        protected void ClearSelectedItems()
        {
            SelectedItems.Clear();
            // SelectedItems is cleared first, then every icon found under a grid child is shown as
            // deselected.
            foreach (RectTransform rect in _grid.GetChildList().Each())
            {
                if (rect == null || rect.transform == null || rect.gameObject == null)
                {
                    continue;
                }

                QLItemIcon icon = rect.GetComponentInChildren<QLItemIcon>();
                if (icon != null)
                {
                    icon.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Empty hooks that subclasses override to react to selection, info requests, sort changes
        /// and loading.
        /// </summary>
        protected virtual void SelectedSingleItem(long id) { }
        protected virtual void AddedItemToSelection(long id) { }
        protected virtual void RemovedItemFromSelection(long id) { }
        protected virtual void ShowItemInfo(long id) { }
        protected virtual void SortTypeChanged(InventorySort sortType) { }
        protected virtual void ModifyIcon(QLItemIcon behaviour) { }
        protected virtual void OnItemsLoaded() { }

        /// <summary>
        /// By default the hero's full gear, sorted by the current sort type; subclasses may return
        /// a different list.
        /// </summary>
        protected virtual List<GearItem> GetItemsToShow()
        {
            return GameMaster.Hero.Gear.SortGearItemsList(_currentSortType);
        }

        private void ResetScrollViewPosition()
        {
            // Without a scroll view, content or viewport there is nothing to scroll, so the call
            // does nothing.
            if (this == null || _scrollView == null || _scrollView.content == null || _scrollView.viewport == null)
            {
                return;
            }
            // go to the upper left corner
            _scrollView.horizontalNormalizedPosition = 0f;
            _scrollView.verticalNormalizedPosition = 1f;
        }
    }
}
