/*
 * Runs one tab of the hero inventory panel: it fetches the hero's items for the configured
 * inventory type and sort, reshapes that list for the tab, and feeds it to a recycling grid that
 * calls back here to create slots and fill them. Inventory changes, sort changes and storage
 * extension only set _refreshItems, and Update consumes that flag, so several changes in one frame
 * lead to a single respawn. Item-selected events open a popup that depends on which tab is
 * showing. _sortedItems keeps the displayed item IDs in order, so selection is limited to visible
 * items and popups can page through them. The chosen sort is stored per inventory type in gameplay
 * settings, and on the Gear tab profiler milestones are recorded around spawning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Facebook.MiniJSON;
using Tornelia.Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.FlowProfiler;
using MobileNativeBridge;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// One instance serves one tab, and _type decides which labels, widgets, sorting paths and
    /// popups apply to it.
    /// </summary>
    public class QLInventoryPanelBehaviour : GenericPanel
    {
        /// <summary>
        /// Chooses which component GetItemComponent takes from an instantiated template and how
        /// SetComponent fills it. Orb and WideIcon both use QLInventorySlotWide but pass different
        /// arguments.
        /// </summary>
        public enum SlotType
        {
            SmallIcon,
            WideIcon,
            Orb
        }

        /// <summary>
        /// Flag set, combined with bitwise OR, that CreateSlot passes to the pool when icons are
        /// taken from it.
        /// </summary>
        public static QLItemIcon.RemovableElement IconPoolType = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount;
        
        /// <summary>
        /// On the orbs tab, true lists equipped orbs ahead of inventory orbs and false strips
        /// docked orbs out. It is loaded from settings by SetShowEquippedOrbsButton, flipped by
        /// ToggleShowSlotIcons, and also hides the equipped-orbs info widget.
        /// </summary>
        [SerializeField] private bool _showSlotIcons;
        [SerializeField] private bool _swipeableDetailsPopup;
        [SerializeField] private TextMeshProUGUI _gearStorageLabel;
        [SerializeField] private TextMeshProUGUI _rarityLabel;
        [SerializeField] private TextMeshProUGUI _boostLabel;
        [SerializeField] private TextMeshProUGUI _levelLabel;
        [SerializeField] private TextMeshProUGUI _typeLabel;
        [SerializeField] private TextMeshProUGUI _potentialLabel;
        [SerializeField] private TextMeshProUGUI _amountLabel;
        [SerializeField] private TextMeshProUGUI _enchanceLabel;
        [SerializeField] private TextMeshProUGUI _tabTitle;
        [SerializeField] private TextMeshProUGUI _labelSellGear;
        [SerializeField] private TextMeshProUGUI _labelStorage;
        [SerializeField] private TextMeshProUGUI _labelAddSlots;
        [SerializeField] private TextMeshProUGUI _labelEquippedOrbs;
        [SerializeField] private TextMeshProUGUI _labelNoOrbs;
        [SerializeField] private TextMeshProUGUI _labelShowAllOrbs;
        [SerializeField] private TextMeshProUGUI _labelOrderBy;
        [SerializeField] private QLMainHeroPanelBehaviour _mainBehaviour;
        [SerializeField] private InventoryType _type;
        [SerializeField] private ScrollRectSnap _horizontalSnap;
        [SerializeField] private ScrollRectEx _verticalView;
        [SerializeField] private QLLoopGrid _grid;
        [SerializeField] private TextMeshProUGUI _countText;
        [SerializeField] private TextMeshProUGUI _sortLabel;
        [SerializeField] private TextMeshProUGUI _labelCapacityTop;
        [SerializeField] private Color _selectedColor;
        [SerializeField] private Color _unselectedColor;
        /// <summary>
        /// Dropdown entries, each carrying the sort it applies. OpenDropDown disables and
        /// highlights the entry matching the current _sort.
        /// </summary>
        [SerializeField] private List<QLDropDownSort> _orderButtons;
        [SerializeField] private GameObject _dropDown;
        [SerializeField] private GameObject _checkboxIcon;
        [SerializeField] private GameObject _emptyScreen;
        [SerializeField] private GameObject _lockedScreen;
        /// <summary>
        /// Placeholder row shown by SetGridBottomWidgets only when a tab other than Gear holds 1 to
        /// 4 items.
        /// </summary>
        [SerializeField] private RectTransform _fakeEmptySlots;
        [SerializeField] private ScrollRectEx _localScrollBar;
        [SerializeField] private GameObject _slotTemplate;
        [SerializeField] private SlotType _slotType;
        
        [SerializeField] private GameObject _showEquippedOrbsInfoWidget;
        [SerializeField] private TextMeshProUGUI _emptyUsableItemsLabel;
        [SerializeField] private TextMeshProUGUI _emptyPartsLabel;
        [SerializeField] private QLPointerNotifier _dropDownBack;

        [Header("Event Items")] 
        [SerializeField] private GameObject _eventParent;
        /// <summary>
        /// Grid margin used when event items head the list. The next field, with 20 on y, is used
        /// when they don't.
        /// </summary>
        private static readonly Vector2 ACTIVE_EVENT_MARGIN = new Vector2(0, 0);
        private static readonly Vector2 INACTIVE_EVENT_MARIN = new Vector2(0, 20f);
        /// <summary>
        /// Number of event items added by the last SpawnInternal. SetComponent compares slot
        /// indexes with it to flag the slot at that index.
        /// </summary>
        private int _eventItemsCount;
        /// <summary>
        /// Spacing written into the grid's LineSpacing at the key eventItems.Count, after the event
        /// item block.
        /// </summary>
        [SerializeField] private int _eventItemsLineSpacing = 35;
        
        /// <summary>
        /// Loaded by SetSorting on enable and changed by ChangeSort. It is read by Spawn,
        /// SetSortLabel and OpenDropDown.
        /// </summary>
        private InventorySort _sort;
        /// <summary>
        /// Deferred respawn request, consumed once per frame in Update.
        /// </summary>
        private bool _refreshItems;
        /// <summary>
        /// Makes only the first spawn reset the scroll to the top, so later respawns keep the
        /// user's position.
        /// </summary>
        private bool _firstRun = true;
        /// <summary>
        /// IDs in display order, event items included but not their header entry.
        /// SelectInventoryRune and SelectInventoryItem ignore IDs missing from it, and they pass it
        /// to popups as ItemsList.
        /// </summary>
        private readonly List<long> _sortedItems = new List<long>();

        protected override void Awake()
        {
            // Subscribes to the events that OnGameEvent handles below.
            ListenToEvents(GameEventType.HeroInventoryChanged,
                GameEventType.ItemSelected,
                GameEventType.LocalizationChanged,
                GameEventType.HeroPanelInventoryViewed);

            // The grid calls CreateSlot when it needs a new slot object and SetComponent to bind
            // an item to a slot at an index. Both must be set before any items are added.
            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;

            if (_dropDownBack != null)
            {
                _dropDownBack.OnPointerDownDelegate = CloseDropDown;
            }

            // Fills the labels once at wake, and UpdateLocalization repeats this when the language
            // changes.
            UpdateStaticText();
            
            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("QL Inventory Tab " + _type + " Enable");
            }
            
            base.Awake();
        }

        /// <summary>
        /// Closes the dropdown and unhooks the snap handlers added in OnEnable, so the handlers are
        /// not added again on every enable cycle. The grid is emptied only when the global flag
        /// asks for it.
        /// </summary>
        protected override void OnDisable()
        {
            CloseDropDown();
            RemoveDragCalls();

            if (GameMaster.Flags.ClearHeroPanelItems)
            {
                ClearItems();
            }

            base.OnDisable();
        }

        /// <summary>
        /// Several refresh requests in one frame collapse into one asynchronous fetch with no
        /// completion callback.
        /// </summary>
        private void Update()
        {
            if (_refreshItems)
            {
                _refreshItems = false;
                Spawn(null);
            }
        }

        /// <summary>
        /// Removes the grid's items, then refreshes it so the visible slots drop what they were
        /// showing.
        /// </summary>
        private void ClearItems()
        {
            _grid.RemoveAllGridItems();
            
            _grid.RefreshAllItems();
        }

        /// <summary>
        /// Two paths. Without a template, an icon comes from the pool or is loaded under this
        /// transform and gets its background frame. With a template, a copy goes under the grid and
        /// its component is chosen by _slotType. A null return means no slot could be made. Spawn
        /// timing is recorded only for the Gear tab.
        /// </summary>
        private MonoBehaviour CreateSlot()
        {
            if (_slotTemplate == null)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();

                QLItemIcon icon;
                if (GameMaster.Flags.IsUsingPoolingSystem)
                {
                    icon = PoolsManagerBehaviour.GetIcon(IconPoolType);
                }
                else
                {
                    icon = ResourceLoader.CreateIcon(transform);
                }

                if (_type == InventoryType.Gear)
                {
                    Flows.GetHeroOpeningProfiler().AddCustomMilestone("QL Icons Spawn", stopwatch.ElapsedMilliseconds);
                }
                
                stopwatch.Stop();

                if (icon == null)
                {
                    GLog.Error("Icon in create slot is null");
                    return null;
                }

                icon.SetBackgroundFrame();

                return icon;
            }

            // Passing false keeps the template's local layout values instead of preserving its
            // world position under the new parent.
            var go = Instantiate(_slotTemplate, _grid.transform, false);

            return GetItemComponent(go);
        }

        /// <summary>
        /// Parameters are unboxed with direct casts, so the sender must pass an InventoryType for
        /// the viewed event and a long ID for the selection event.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroPanelInventoryViewed:
                    // SetCurrentItemsAsViewed also returns unless the type matches this panel's
                    // _type.
                    if (gameEvent.Parameter == null) return;
                    SetCurrentItemsAsViewed((InventoryType)gameEvent.Parameter);
                    break;
                case GameEventType.HeroInventoryChanged:
                case GameEventType.HeroStatsChanged:
                    // The respawn is deferred to Update instead of being run here.
                    _refreshItems = true;
                    break;
                case GameEventType.ItemSelected:

                    // Selections made while any popup is open are ignored, and the dropdown stays
                    // as it is.
                    if (PopupManager.Instance.IsAnyPopupOpened()) break;
                        
                    CloseDropDown();

                    var currentInventoryType = _mainBehaviour.GetCurrentInventoryType();
                    // Type-specific handling runs only on the tab currently shown. In every other
                    // case the event falls through to SelectInventoryItem, which returns unless
                    // the ID is among this panel's displayed items.
                    if (currentInventoryType == _type)
                    {
                        if (currentInventoryType == InventoryType.Glyphs)
                        {
                            SelectInventoryRune((long)gameEvent.Parameter);
                            break;
                        }

                        if (currentInventoryType == InventoryType.Items)
                        {
                            ShowItemPopup((long)gameEvent.Parameter);
                            break;
                        }

                        if (currentInventoryType == InventoryType.Schemes)
                        {
                            ShowShardCombinedItem((long)gameEvent.Parameter);
                            break;
                        }
                    }

                    SelectInventoryItem((long)gameEvent.Parameter, gameEvent.Sender);
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Reapplies the static labels and then the two optional empty-state texts, upper-cased.
        /// </summary>
        protected override void UpdateLocalization()
        {
            UpdateStaticText();
            
            if (_emptyUsableItemsLabel != null)
                _emptyUsableItemsLabel.text = Lexicon.Get(LexiconTags.I_EMPTY_USABLE_ITEMS_PANEL).ToUpper();
            if (_emptyPartsLabel != null)
                _emptyPartsLabel.text = Lexicon.Get(LexiconTags.I_EMPTY_PARTS_PANEL).ToUpper();
        }

        /// <summary>
        /// The order matters because Spawn reads both _showSlotIcons and _sort. The checkbox
        /// setting and the stored sort must be loaded before the sort label is set and before the
        /// spawn.
        /// </summary>
        protected override void OnEnable()
        {
            SetShowEquippedOrbsButton();
            ResetGradients();
            SetSorting();
            SetSortLabel();
            SetDragCalls();
            Spawn(null);
            base.OnEnable();
        }
        /// <summary>
        /// Each general label is optional and skipped when it is not assigned.
        /// </summary>
        private void UpdateStaticText()
        {
            if (_gearStorageLabel != null)
                _gearStorageLabel.text = Lexicon.Get(LexiconTags.T_STORAGE);
            
            if (_labelOrderBy != null)
                _labelOrderBy.text = Lexicon.Get(LexiconTags.I_ORDER_BY);
            
            if (_rarityLabel != null)
                _rarityLabel.text = Lexicon.Get(LexiconTags.B_RARITY);

            if (_boostLabel != null)
                _boostLabel.text = Lexicon.Get(LexiconTags.B_BOOST);

            if (_levelLabel != null)
                _levelLabel.text = Lexicon.Get(LexiconTags.B_LEVEL);

            if (_typeLabel != null)
                _typeLabel.text = Lexicon.Get(LexiconTags.B_TYPE);

            if (_potentialLabel != null)
                _potentialLabel.text = Lexicon.Get(LexiconTags.I_POTENTIAL);

            if (_amountLabel != null)
                _amountLabel.text = Lexicon.Get(LexiconTags.I_AMOUNT);

            if (_enchanceLabel != null)
                _enchanceLabel.text = Lexicon.Get(LexiconTags.B_ENHANCE);

            if (_tabTitle != null)
            {
                // Inventory types other than the four listed get a literal placeholder title.
                _tabTitle.text = _type == InventoryType.Gear ? Lexicon.Get(LexiconTags.B_GEAR)
                    : _type == InventoryType.Glyphs ? Lexicon.Get(LexiconTags.T_ORBS)
                    : _type == InventoryType.Items ? Lexicon.Get(LexiconTags.B_ITEMS)
                    : _type == InventoryType.Schemes ? Lexicon.Get(LexiconTags.T_PARTS)
                    : "TAB NAME";
            }

            UpdateGearText();
            UpdateOrbText();
            
            SetSortLabel();
        }

        /// <summary>
        /// On the Gear tab all three labels must be assigned, because they are not null-checked.
        /// </summary>
        private void UpdateGearText()
        {
            if (_type != InventoryType.Gear) return;
            
            _labelSellGear.text = Lexicon.Get(LexiconTags.I_ITEM_SHOP_SELL_GEAR);
            _labelStorage.text = Lexicon.Get(LexiconTags.T_STORAGE);
            _labelAddSlots.text = Lexicon.Get(LexiconTags.T_ADD_INVENTORY_SLOTS);
        }

        /// <summary>
        /// On the orbs tab the three orb labels must be assigned.
        /// </summary>
        private void UpdateOrbText()
        {
            if (_type != InventoryType.Glyphs) return;
            
            _labelEquippedOrbs.text = Lexicon.Get(LexiconTags.T_EQUIPPED_ORBS);
            _labelNoOrbs.text = Lexicon.Get(LexiconTags.I_NO_ORBS_TO_SHOW);
            _labelShowAllOrbs.text = Lexicon.Get(LexiconTags.I_SHOW_ALL_EQUIPPED_ORBS);
        }
        
        /// <summary>
        /// A static method that reads only hero gear. An unknown ID does nothing. Giftboxes and
        /// lockboxes open the package popup, and any other item opens the usable-item popup. Both
        /// receive the same config type.
        /// </summary>
        private static void ShowItemPopup(long id)
        {
            var item = GameMaster.Hero.Gear.GetItem(id);

            if (item == null) return;

            if (item.IsGiftbox || item.Slot == GearItem.EquipSlot.Lockbox)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config
                {
                   ItemToBuy = item
                });
                return;
            }
            PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config
            {
                ItemToBuy = item
            });
        }

        /// <summary>
        /// The part is looked up in world items, not hero gear. A missing part or missing combined
        /// item is logged, while an item that is not a part is skipped silently.
        /// </summary>
        private void ShowShardCombinedItem(long id)
        {
            GearItem shard = GameMaster.World.Items.GetItem(id);
            if (shard == null)
            {
                Log.Message(MessageType.Error, $"Item with id: {id} is null");
                return;
            }

            if (shard.IsPart == false)
            {
                return;
            }

            GearItem combinedItem = shard.ShardCombineItem;
            if (combinedItem == null)
            {
                Log.Message(MessageType.Error, $"CombainedItem with id: {id} is null");
                return;
            }
            
            // The part is marked seen and the grid repositioned before the popup opens, so the
            // part's slot is redrawn first. The popup shows the item the part combines into, with
            // the part itself attached.
            shard.MarkSeen();
            _grid.Reposition();

            PopupManager.Instance.ShowPopup(
                PopupType.ItemComaprison, 
                new QLItemDetailsBehaviour.Parameters
                {
                    Item = combinedItem,
                    ItemPart = shard
                });
        }
        /// <summary>
        /// Hides the placeholder row on enable, and SetGridBottomWidgets decides again after the
        /// spawn.
        /// </summary>
        private void ResetGradients()
        {
            if (_fakeEmptySlots != null)
            {
                _fakeEmptySlots.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Amount and PartsAmount share one label, as do Type and PartsType. EnhanceLevel reads
        /// "enhance" on the orbs tab and "stage" elsewhere. Any sort not listed leaves the previous
        /// text in place.
        /// </summary>
        private void SetSortLabel()
        {
            if (_sortLabel == null) return;
            
            switch (_sort)
            {
                case InventorySort.Rarity:
                    _sortLabel.text = Lexicon.Get(LexiconTags.B_RARITY);
                    break;
                case InventorySort.Price:
                    _sortLabel.text = Lexicon.Get(LexiconTags.B_PRICE);
                    break;
                case InventorySort.Amount:
                case InventorySort.PartsAmount:
                    _sortLabel.text = Lexicon.Get(LexiconTags.I_AMOUNT);
                    break;
                case InventorySort.Boost:
                    _sortLabel.text = Lexicon.Get(LexiconTags.B_BOOST);
                    break;
                case InventorySort.Level:
                    _sortLabel.text = Lexicon.Get(LexiconTags.B_LEVEL);
                    break;
                case InventorySort.Type:
                case InventorySort.PartsType:
                    _sortLabel.text = Lexicon.Get(LexiconTags.B_TYPE);
                    break;
                case InventorySort.EnhanceLevel:
                    {
                        _sortLabel.text = _type == InventoryType.Glyphs ? Lexicon.Get(LexiconTags.B_ENHANCE) : Lexicon.Get(LexiconTags.T_STAGE);
                    }
                    break;
                case InventorySort.Potential:
                    _sortLabel.text = Lexicon.Get(LexiconTags.I_POTENTIAL);
                    break;
            }
        }

        /// <summary>
        /// Gear only. For example, count 52 and capacity 50 gives "52&lt;size=80%&gt;/50", tinted
        /// red in the count text and with a hex colour in the top label. A count equal to the
        /// capacity is not tinted.
        /// </summary>
        private void SetCapacity(int count, int capacity)
        {
            if (_type == InventoryType.Gear)
            {
                var value = string.Format($"{count}<size=80%>/{capacity}");
                _countText.SetText(count > capacity ? $"<color=red>{value}" : $"{value}");
                _labelCapacityTop.text = count > capacity ? $"<color=#FA5722FF>{value}" : $"{value}";
            }
        }

        /// <summary>
        /// Shows the equipped-orbs hint only when orbs are docked, nothing is listed, and equipped
        /// orbs are hidden. It reads _sortedItems, so it runs after SpawnInternal has filled it.
        /// </summary>
        private void SetCustomWidgets()
        {
            if (_showEquippedOrbsInfoWidget != null)
            {
                bool anyItems = _sortedItems.Count > 0;
                bool orbsEquipped = GameMaster.Hero.Gear.GetAllDockedGlyphs(InventorySort.None).Count > 0;
                _showEquippedOrbsInfoWidget.SetActive(orbsEquipped && !anyItems && !_showSlotIcons);
            }
        }
        
        /// <summary>
        /// When the extension completes, the callback only sets the flag, and the grid rebuilds on
        /// the next Update.
        /// </summary>
        private void CallExtendInventory()
        {
            HeroActivity.ExtendInventory(_type, () => { _refreshItems = true; });
        }
        
        /// <summary>
        /// Acts as a toggle: a second press closes the dropdown. Before opening, it greys out the
        /// entry for the current sort.
        /// </summary>
        public void OpenDropDown()
        {
            var activeState = _dropDown.activeSelf;

            if (activeState)
            {
                CloseDropDown();
                return;
            }
            
            foreach (var orderButton in _orderButtons)
            {
                var sortMethodIsActive = orderButton.Sort == _sort;
                orderButton.Button.interactable = !sortMethodIsActive;
                orderButton.Title.color = sortMethodIsActive ? _selectedColor : _unselectedColor;
            }

            _dropDown.SetActive(true);

            _sortLabel.color = _selectedColor;
        }

        /// <summary>
        /// Saves the choice under this tab's type so other tabs keep their own sort, and sets the
        /// flag instead of spawning directly.
        /// </summary>
        public void ChangeSort(QLDropDownSort sort)
        {
            _sort = sort.Sort;
            
            GameplaySettings.InventorySorting.ModifyInPlace(x => x[_type] = _sort);

            CloseDropDown();
            SetSortLabel();
            _refreshItems = true;
        }

        /// <summary>
        /// Does nothing when the dropdown is unassigned or already closed, so the snap and drag
        /// handlers can call it freely.
        /// </summary>
        public void CloseDropDown()
        {
            if (_dropDown == null || !_dropDown.gameObject.activeSelf) return;

            _sortLabel.color = _unselectedColor;
            _dropDown.SetActive(false);
        }

        /// <summary>
        /// The cap check reads the Gear inventory size against the configured maximum. At or above
        /// it, an alert shows and no popup opens. Otherwise the popup shows the configured price
        /// and slot count, and confirming runs CallExtendInventory.
        /// </summary>
        public void ExtendInventory()
        {
            if (GameMaster.World.Hero.Stats.MaxInventorySize(InventoryType.Gear) >= GameMaster.World.Config.InventorySizeMax)
            {
                AlertManager.Instance.ShowAlert("I_MAX_INVENTORY_SIZE_REACHED");
                return;
            }
            var price = GameMaster.World.Config.GetExtendInventoryPrice();
            var cnt = GameMaster.World.Config.ConstantExtendInventorySlots;
            Action action = CallExtendInventory;

            PopupManager.Instance.ShowPopup(PopupType.ExpandStorage, new QLExpandStoragePopup.Config
            {
                price = price,
                count = cnt,
                confirmAction = action
            });
        }

        /// <summary>
        /// Paired with RemoveDragCalls in OnDisable. Each enable adds exactly one subscription per
        /// event.
        /// </summary>
        private void SetDragCalls()
        {
            _horizontalSnap.OnDragEndEvent += OnDragEnd;
            _horizontalSnap.OnSnapBeginEvent += CloseDropDown;
        }

        private void RemoveDragCalls()
        {
            _horizontalSnap.OnDragEndEvent -= OnDragEnd;
            _horizontalSnap.OnSnapBeginEvent -= CloseDropDown;
        }

        /// <summary>
        /// When a swipe settles after leaving the parts tab, the parts are marked as viewed.
        /// SetCurrentItemsAsViewed returns early unless this panel is the Schemes one.
        /// </summary>
        private void OnDragEnd(Transform centered)
        {
            if (_mainBehaviour.GetPreviousTab() == QLMainHeroPanelBehaviour.HeroPanelTabs.Schemes)
            {
                SetCurrentItemsAsViewed(InventoryType.Schemes);
            }

            CloseDropDown();
        }

        /// <summary>
        /// Only panels with a checkbox load the stored setting, and others keep the serialized
        /// value.
        /// </summary>
        private void SetShowEquippedOrbsButton()
        {
            if (_checkboxIcon == null)
            {
                return;
            }

            _showSlotIcons = GameplaySettings.ShowEquippedOrbsInventory.Get();
            
            _checkboxIcon.SetActive(_showSlotIcons);
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an unvisited element into the index just
        /// checked.
        /// </summary>
        private void RemoveDockedRunes(List<GearItem> items)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                if (item.IsDocked)
                {
                    items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Falls back to Rarity when no sort has been stored for this inventory type.
        /// </summary>
        private void SetSorting()
        {
            if (!GameplaySettings.InventorySorting.Get().TryGetValue(_type, out var sort))
            {
                sort = InventorySort.Rarity;
            }

            _sort = sort;
        }

        /// <summary>
        /// Stable partition that keeps relative order within each group. For example, A 2/5, B 6/5,
        /// C 1/3 and D 3/3 (amount/required) become B, D, A, C. B is inserted at 0, D at 1, and A
        /// and C are appended.
        /// </summary>
        private static List<GearItem> MoveCraftableOnTop(IList<GearItem> items)
        {
            var finalList = new List<GearItem>();

            var index = 0;
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i].Amount >= items[i].PartsRequiredCount)
                {
                    finalList.Insert(index++, items[i]);
                }
                else
                {
                    finalList.Add(items[i]);
                }
            }

            return finalList;
        }

        /// <summary>
        /// The locked screen shows only on the orbs tab while orbs are locked. The empty screen
        /// shows only on the orbs tab when orbs are unlocked and nothing is listed. The count given
        /// here is taken after docked orbs have been removed.
        /// </summary>
        private void SetGridBottomWidgets(int count)
        {
            var orbsUnlocked = GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Orbs);

            if (_lockedScreen != null)
            {
                var lockedState = false;
                if (_type == InventoryType.Glyphs)
                {
                    lockedState = !orbsUnlocked;
                }

                _lockedScreen.SetActive(lockedState);
            }

            if (_emptyScreen != null)
            {
                var isEmpty = false;
                if (_type == InventoryType.Glyphs)
                {
                    isEmpty = count <= 0 && orbsUnlocked;
                }

                _emptyScreen.SetActive(isEmpty);
            }

            if (_fakeEmptySlots != null && _fakeEmptySlots.gameObject != null)
            {
                // Shows the placeholder for 1 to 4 items on tabs other than Gear. The Gear tab
                // pads itself through MinCount instead.
                _fakeEmptySlots.gameObject.SetActive(count < 5 && count > 0 && _type != InventoryType.Gear);
            }
        }

        // On each change to the inventory, spawn will be called
        private void Spawn(Action onFinish)
        {
            // The fetch completes asynchronously. The Unity null check stops the callback from
            // touching a panel destroyed in the meantime.
            GameMaster.Hero.Gear.GetInventoryItemsByTypeAsync(_type, _sort, sorted =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }

                // Docked orbs come first, and the fetched inventory list is appended after them.
                // SpawnInternal then skips RemoveDockedRunes because _showSlotIcons is true.
                if (_type == InventoryType.Glyphs && _showSlotIcons)
                {
                    var dockedRunes = sorted;
                    sorted = GameMaster.Hero.Gear.GetAllDockedGlyphs(_sort);
                    sorted.AddRange(dockedRunes);
                }
                else if (_type == InventoryType.Schemes)
                {
                    // Because packets are not being moved issue with default sort from backend need to resort on ascending/ descending
                    if (_sort == InventorySort.PartsAmount)
                    {
                        // Reversing runs before the craftable partition, so parts that are ready
                        // to combine still end up first.
                        sorted.Reverse();
                    }
                    sorted = MoveCraftableOnTop(sorted);
                }
                
                List<GearItem> eventItems = new List<GearItem>();
                // Event items are pulled out walking backwards, so eventItems ends up in reverse
                // order. For example, sorted [a(event), b, c(event)] leaves eventItems [c, a] and
                // sorted [b].
                if (_type == InventoryType.Items)
                {
                    for (int i = sorted.Count - 1; i >= 0; i--)
                    {
                        if (sorted[i].EventID != 0)
                        {
                            eventItems.Add(sorted[i]);
                            sorted.RemoveAt(i);
                        }
                    }
                }
                SpawnInternal(sorted, eventItems, onFinish);
            });
        }

        /// <summary>
        /// Rebuilds the grid and _sortedItems from scratch on every call, so no slot or ID survives
        /// from the previous spawn.
        /// </summary>
        private void SpawnInternal(List<GearItem> items, List<GearItem> eventItems, Action onFinish)
        {
            GLog.Info("Spawning inventory: ", _type);

            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("QL Inventory Tab Starting Spawn()");
            }
            
            _sortedItems.Clear();
            _grid.RemoveAllGridItems();
            
            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler()
                    .SetMilestone("Spawn() grid clear and remove items");
            }

            // to ALWAYS show @maxCap slots in inventory
            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler()
                    .SetMilestone("After GetItems()");
            }

            // Rounds the larger of the item count and storage size up to a full row. For example,
            // 23 items, size 20 and 5 columns gives 23, and 23 % 5 = 3 adds 2 for 25. It is
            // applied only as the Gear MinCount.
            int maxCap = Mathf.Max(items.Count, GameMaster.Hero.Stats.MaxInventorySize(_type));
            maxCap = maxCap + ((maxCap % _grid.GetColumnsCount()) != 0 ? _grid.GetColumnsCount() - (maxCap % _grid.GetColumnsCount()) : 0);
            
            if (_type == InventoryType.Glyphs && !_showSlotIcons)  
            {
                RemoveDockedRunes(items);
            }
            
            // Uses the count taken after docked orbs were removed, which drives the empty and
            // placeholder widgets.
            SetGridBottomWidgets(items.Count);
            
            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("After Setting BottomWidgets");
            }

            SetCapacity(items.Count, GameMaster.Hero.Stats.MaxInventorySize(_type));
            
            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("After SetCapacity ()");
            }

            // Event items count only on the Items tab and only when at least one was split off in
            // Spawn.
            var eventItemsActive = EventItemsEnabled() && eventItems != null && eventItems.Count > 0;
            _grid.OverrideMargin(eventItemsActive ? ACTIVE_EVENT_MARGIN : INACTIVE_EVENT_MARIN);
            
            // LineSpacing and _eventItemsCount are reset on every spawn, so a previous event block
            // leaves no spacing behind.
            _grid.LineSpacing.Clear();
            _eventItemsCount = 0;
            if (eventItemsActive)
            {
                _grid.OverrideMargin(ACTIVE_EVENT_MARGIN);
                
                // The first event item is added twice. Grid index 0 acts as a header that is not
                // in _sortedItems, and the event items take indexes 1 to n, so index n, equal to
                // _eventItemsCount, is the last one.
                _grid.AddGridItem(eventItems[0]); //Add header icon
                for (var i = 0; i < eventItems.Count; i++)
                {
                    var item = eventItems[i];
                    _grid.AddGridItem(item);
                    _sortedItems.Add(item.ID);
                    _eventItemsCount++;
                }
                _grid.LineSpacing[eventItems.Count] = _eventItemsLineSpacing;
            }
            
            // Regular items follow any event block, and their IDs continue _sortedItems in the
            // same order.
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];

                _grid.AddGridItem(item);

                _sortedItems.Add(item.ID);
            }

            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("After added grid items");
            }
            
            // Only the Gear tab is padded with empty slots up to maxCap. SetComponent receives a
            // null item for those.
            _grid.MinCount = _type == InventoryType.Gear ? maxCap : 0;
            
            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("Whole Grid reposition start");
            }

            _grid.Reposition();
            
            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("Whole Grid reposition");
            }

            // Only the first spawn resets the scroll to the top. Later respawns leave the scroll
            // position as it is.
            if (_firstRun)
            {
                _firstRun = false;
                _verticalView.verticalNormalizedPosition = 1f;
            }
            
            SetCustomWidgets();
            
            // Runs after Reposition, so callers such as ToggleShowSlotIcons act on a grid that is
            // already laid out.
            onFinish?.Invoke();

            if (_type == InventoryType.Gear)
            {
                Flows.GetHeroOpeningProfiler().SetMilestone("Spawn() Finish");
                // The Gear profiler flow is ended after every spawn that finishes.
                Flows.GetHeroOpeningProfiler().End();
            }
        }

        private bool EventItemsEnabled()
        {
            return _type == InventoryType.Items;
        }
        
        /// <summary>
        /// Marks the tab as seen in a way that depends on the type. Gear and orbs record every ID
        /// as seen this session. Parts that are ready to combine are stored once in MergeReadyParts
        /// and marked seen, then all parts are marked viewed. Other types mark only new items, and
        /// the badge event is raised at the end.
        /// </summary>
        private void SetCurrentItemsAsViewed(InventoryType type)
        {
            if (_type != type) return;

            var items = GameMaster.Hero.Gear.GetInventoryItemsByType(_type, InventorySort.None);

            var ids = new HashSet<long>();
            var itemIds = new HashSet<long>();

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (_type != InventoryType.Glyphs && _type != InventoryType.Gear && _type != InventoryType.Schemes)
                {
                    if (item.IsNew())
                    {
                        ids.Add(item.ID);
                    }
                }

                if (_type == InventoryType.Gear || _type == InventoryType.Glyphs)
                {
                    itemIds.Add(item.ID);
                }

                if (_type == InventoryType.Schemes)
                {
                    // Contains stops a ready part from being stored and marked seen again on later
                    // views.
                    if (item.Amount >= item.PartsRequiredCount && !GameplaySettings.MergeReadyParts.Get().Contains(item.ID))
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
            
            switch (_type)
            {
                case InventoryType.Gear:
                case InventoryType.Glyphs:
                    GameplaySettings.MarkSessionItemsSeen(itemIds);
                    break;
                case InventoryType.Schemes:
                    GameMaster.Hero.Gear.MarkAllPartsAsViewed();
                    _grid.RefreshCurrent();
                    break;
                default:
                    GearItem.MarkSeen(ids);
                    break;
            }
            
            GameMaster.Events.Rise(GameEventType.RefreshNewItemsBadge);
        }

        /// <summary>
        /// Returns null for a null object or an unknown slot type, which CreateSlot passes on to
        /// the grid.
        /// </summary>
        private MonoBehaviour GetItemComponent(GameObject itemObject)
        {
            if (itemObject == null)
            {
                return null;
            }

            switch (_slotType)
            {
                case SlotType.SmallIcon:
                    return itemObject.GetComponent<QLItemIcon>();
                case SlotType.Orb:
                case SlotType.WideIcon:
                    return itemObject.GetComponent<QLInventorySlotWide>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The item is null for padding slots. Each branch logs and returns when the slot is not
        /// the component its type expects.
        /// </summary>
        private void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            var item = itemObject as GearItem;
            
            switch (_slotType)
            {
                case SlotType.SmallIcon:
                {
                    var itemIcon = slot as QLItemIcon;
                    if (itemIcon == null)
                    {
                        Log.Message(MessageType.Warning, "wrong behaviour for inventory slot: ", _slotType);
                        return;
                    }

                    // Empty padding slot. Slots whose index is at or past the Gear storage size
                    // are dimmed to 0.3 with the collider off. With size 20, indexes 20 and up are
                    // dimmed, and 0 to 19 stay clickable.
                    if (item == null)
                    {
                        var isBeyondCapacity = index >= GameMaster.Hero.Stats.MaxInventorySize(InventoryType.Gear);
                        itemIcon.Set(new QLItemIcon.Config
                        {
                            IconSize = 104,
                            Alpha = isBeyondCapacity ? 0.3f : 1.0f,
                            ColliderEnabled = !isBeyondCapacity,
                        });
                    }
                    else
                    {
                        itemIcon.Set(new QLItemIcon.Config
                        {
                            Item = item,
                            IconSize = 104,
                            EventType = GameEventType.ItemSelected,
                            RefreshNewBadge = true
                        });
                    }
                }
                    break;
                case SlotType.Orb:
                {
                    var wideSlot = slot as QLInventorySlotWide;
                    if (wideSlot == null)
                    {
                        Log.Message(MessageType.Warning, "wrong behaviour for inventory slot: ", _slotType);
                        return;
                    }

                    // ID 0 stands for an empty slot.
                    wideSlot.SetSlot(item?.ID ?? 0, _showSlotIcons);
                }
                    break;
                case SlotType.WideIcon:
                {
                    var wideSlot = slot as QLInventorySlotWide;
                    if (wideSlot == null)
                    {
                        Log.Message(MessageType.Warning, "wrong behaviour for inventory slot: ", _slotType);
                        return;
                    }
                    
                    bool isEvent = EventItemsEnabled();
                    bool isEventItem = isEvent && item != null && item.EventID != 0;
                    // Index 0 is the duplicate header entry added in SpawnInternal. The last
                    // argument flags the slot whose index equals _eventItemsCount.
                    bool isHeader = isEventItem && index == 0;
                    
                    wideSlot.SetSlot(item?.ID ?? 0, false, false, isEventItem, isHeader, _eventItemsCount == index);
                }
                    break;
            }
        }
        
        /// <summary>
        /// Accepts only displayed IDs that resolve to an orb in world items. The popup gets the
        /// whole displayed list to step through.
        /// </summary>
        public void SelectInventoryRune(long runeId)
        {
            if (!_sortedItems.Contains(runeId)) return;

            var item = GameMaster.World.Items.GetItem(runeId);
            if (item == null)
            {
                Log.Message(MessageType.Error, $"rune is null in world. ID: {runeId}");
                return;
            }

            if (!item.IsOrb) return;

            var setup = new QLOrbPopupBehaviour.GlyphPopupSetup
            {
                Glyph = item,
                ItemsList = _sortedItems
            };

            PopupManager.Instance.ShowPopup(PopupType.Glyph, setup);
        }

        /// <summary>
        /// Accepts only displayed IDs that resolve to a wearable item. The callback passed last to
        /// ShowPopup respawns directly rather than through the flag.
        /// </summary>
        public void SelectInventoryItem(long itemId, object sender)
        {
            if (!_sortedItems.Contains(itemId)) return;
            
            var item = GameMaster.Hero.Gear.GetInventoryItemByID(itemId);
            if (item == null)
            {
                Log.Message(MessageType.Error, " null item");
                return;
            }

            if (!item.IsWearable()) return;

            PopupManager.Instance.ShowPopup(
                PopupType.ItemComaprison,
                new QLItemDetailsBehaviour.Parameters
                {
                    Item = item,
                    ItemsList = _sortedItems,
                    ShowRunes = false
                },
                null,
                () =>
                {
                    Spawn(null);
                });
        }
        
        public void GoToShop()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ItemShop);
        }
        
        public void ScrollToBottom()
        {
            // In a Unity ScrollRect, a normalized vertical position of 0 is the bottom.
            _localScrollBar.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Saves the new state, then rebuilds with equipped orbs shown or removed. The scroll reset
        /// runs as onFinish, so it applies after the new layout.
        /// </summary>
        public void ToggleShowSlotIcons()
        {
            _showSlotIcons = !_showSlotIcons;
            _checkboxIcon.SetActive(_showSlotIcons);
            GameplaySettings.ShowEquippedOrbsInventory.Set(_showSlotIcons);
            
            Spawn(() =>
            {
                _localScrollBar.verticalNormalizedPosition = 1.0f;
            });
        }
    }
}
