/*
 * Shows the full details popup for one gear item and runs its actions. SetupContent takes a
 * Parameters object, and anything else clears the view. SetItem copies the parameters into private
 * state, then runs a fixed chain of setup steps that fill labels, orb slots, the split-to-parts
 * panel, the action buttons, the icon and the compare popup. The visibility rules all read the
 * same state: Item, _itemPart, _itemToBuy, _showButtons, _showRunes and _heroProfileID, where a
 * nonzero profile ID hides the owner-only actions. While the popup is open, game events re-run
 * parts of the setup, and click handlers open other popups, change hero gear or send shop and
 * crafting requests.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Zenject;
using System.Linq;

namespace Questland
{
    public class QLItemDetailsBehaviour : QLItemDetailsSmallBehaviour
    {
        /// <summary>
        /// The first read calls Di.Resolve for an ItemsIndex and stores it in _index, and later
        /// reads return the stored value. CreateIcon reads it only when the popup was opened with
        /// IsSpawnedFromIndex.
        /// </summary>
        private ItemsIndex Index
        {
            get
            {
                if (_index == null)
                {
                    _index = Di.Resolve<ItemsIndex>();
                }

                return _index;
            }
        }

        /// <summary>
        /// Builds the compare popup from _comparePrefab under _compareParent on first read and
        /// caches it. Instantiate is called with the world-position flag set, so local position and
        /// scale are then reset to zero and one to sit on the parent. If instantiation yields null,
        /// an error is logged and null is returned, nothing is cached and the next read tries
        /// again, which is why several callers test for null first.
        /// </summary>
        private QLCompareItemDetailsPopupBehaviour ComparePopup
        {
            get
            {
                if (_comparePopup != null)
                    return _comparePopup;

                _comparePopup = Instantiate(_comparePrefab, _compareParent, true);

                if (_comparePopup == null)
                {
                    GLog.Error("Cannot instantiate compare popup prefab");
                    return null;
                }

                _comparePopup.transform.localPosition = Vector3.zero;
                _comparePopup.transform.localScale = Vector3.one;

                return _comparePopup;
            }
        }

        /// <summary>
        /// Static, so the compare toggle is shared by every instance and carries over from one
        /// shown item to the next. OnDisable and Reset set it back to false.
        /// </summary>
        public static bool IsCompareEnabled;

        // Compare popup should be behind icon popups
        private const int COMPARE_POPUP_OFFSET = 50;

        // Texts and split-to-parts views are behind shards but in front of item icon
        private const int LVL_TEXT_AND_SPLIT_TO_PARTS_DEPTH = 20;

        /// <summary>
        /// Local X positions for the buy button: 150 on its own, 35 when the compare button is
        /// active. SetupBuyButton picks one.
        /// </summary>
        private const float BUY_BUTTON_NORMAL_POS_X = 150f;
        private const float BUY_BUTTON_OFFSET_POS_X = 35f;

        /// <summary>
        /// Tint for the big icon when the popup was opened from the index and the template has not
        /// been discovered yet. The default is black at half alpha.
        /// </summary>
        [SerializeField] private Color _indexMissingColor = new Color(0, 0, 0, 0.5f);

        [SerializeField] private GameObject _levelContainer;

        [SerializeField] private TMPro.TextMeshProUGUI _levelLabel;

        [SerializeField] private QLButtonLoader _goToDivideButton;

        [SerializeField] private GameObject _goToDivideContainer;

        [SerializeField] private TMPro.TextMeshProUGUI _goldExpLabel;

        [SerializeField] private Color _goldTextColor;

        [SerializeField] private GameObject _orbsContainer;

        [SerializeField] private List<QLOrbSlotBehaviour> _orbSlots;

        [SerializeField] private CanvasGroup _splitToPartsCanvasGroup;

        [SerializeField] private GameObject _splitToPartsContainer;

        [SerializeField] private Canvas _splitToPartsDepth;

        [SerializeField] private QLButtonLoader _upgradeButton;

        [SerializeField] private QLButtonLoader _boostButton;

        [SerializeField] private QLButtonLoader _swapButton;

        [SerializeField] private QLButtonLoader _unequipButton;

        [SerializeField] private QLButtonLoader _equipButton;

        [SerializeField] private GameObject _compareButton;

        [SerializeField] private QLButtonLoader _buyButton;

        [SerializeField] private QLButtonLoader _mergeButton;

        [SerializeField] private QLButtonLoader _mergeAllButton;

        [SerializeField] private QLButtonLoader _closeButton;

        [SerializeField] private TMPro.TextMeshProUGUI _additionalLabel;

        [SerializeField] private Image _partIcon;

        [SerializeField] private GameObject _partInfo;

        [SerializeField] private GameObject _buttonsContainer;

        [SerializeField] private TMPro.TextMeshProUGUI _reducedStatsInfo;

        [SerializeField] private TutorialElementBehaviour _equipButtonTutorialElement;
        [SerializeField] private TutorialElementBehaviour _upgradeButtonTutorialElement;
        [SerializeField] private TutorialElementBehaviour _orbMenuTutorialElement;

        [SerializeField] private Transform _bigIconParent;

        [Header("New Compare Option")]
        [SerializeField] private QLCompareItemDetailsPopupBehaviour _comparePrefab;
        [SerializeField] private RectTransform _compareParent;
        [SerializeField] private SwitchBehaviour _compareSwitch;
        
        [SerializeField] private Canvas _exitButtonDepth;
        [SerializeField] private Canvas _comparePopupDepth;
        [SerializeField] private Canvas _levelNumberDepth;

        [SerializeField] private CanvasGroup _newStatisticsCanvasGroup;
        [SerializeField] private QLItemStatisticsBehaviour _itemStatisticsBehaviour;
        
        [SerializeField] private RectTransform _boostBadgeParent;

        /// <summary>
        /// Static, so a depth set through one instance is also used by CreateIcon on any instance.
        /// SetDepth stores it even when it returns early because a canvas is unassigned.
        /// </summary>
        private static int _lastSetDepth;

        /// <summary>
        /// Zero means the local hero's own gear is shown. Any other value is the profile being
        /// viewed: the owner-only buttons are hidden, and orb slots read from HeroProfileItems
        /// instead of the local world.
        /// </summary>
        private long _heroProfileID;

        private QlItemIconBig _itemIcon;

        private QLBadge _isBoostAvailableBadge;

        private Action _onBuy;
        private Action _onSwap;

        /// <summary>
        /// Copied from Parameters in SetItem and cleared when SetItem gets null. _showRunes decides
        /// whether the orb container appears and also blocks splitting into parts.
        /// _isSpawnedFromIndex turns on the discovered check for the icon.
        /// </summary>
        private bool _showRunes;
        private bool _showButtons;
        private bool _isSpawnedFromIndex;

        /// <summary>
        /// A non-null _itemToBuy enables the buy flow. A non-null _itemPart puts the popup in shard
        /// view: it sets _isPart, allows the merge buttons, and suppresses the level container, the
        /// boost suffix, the boost button and the split panel.
        /// </summary>
        private GearItem _itemToBuy;
        private GearItem _itemPart;

        /// <summary>
        /// Set in SetValues for items above level 1 that sit in Collection1 or Collection2. It
        /// drives the icon's level color and the go-to-divide container.
        /// </summary>
        private bool _isStatCut;

        private QLCompareItemDetailsPopupBehaviour _comparePopup;
        private ItemsIndex _index;

        /// <summary>
        /// When set, SetValues calls this instead of GearItem.MarkSeen. It is cleared on disable
        /// and when SetItem receives null.
        /// </summary>
        protected Action<GearItem> _customMarkItemAsSeen;

        public GearItem GetItem()
        {
            return Item;
        }

        /// <summary>
        /// Sorting orders are laid out relative to the given depth: the level number and
        /// split-to-parts canvases at depth plus 20, the compare popup at plus 50, and the exit
        /// button one above that so it draws over the compare popup. For depth 100 that gives 120,
        /// 120, 150 and 151. If the icon or any of the four canvases is missing, only the static
        /// depth is stored.
        /// </summary>
        public void SetDepth(int depth)
        {
            _lastSetDepth = depth;
            if (_itemIcon == null || _levelNumberDepth == null || _splitToPartsDepth == null ||
                _comparePopupDepth == null ||
                _exitButtonDepth == null)
                return;

            _itemIcon.SetDepth(depth);
            _levelNumberDepth.overrideSorting = true;
            _levelNumberDepth.sortingOrder = _lastSetDepth + LVL_TEXT_AND_SPLIT_TO_PARTS_DEPTH;
            _splitToPartsDepth.overrideSorting = true;
            _splitToPartsDepth.sortingOrder = _lastSetDepth + LVL_TEXT_AND_SPLIT_TO_PARTS_DEPTH;
            _comparePopupDepth.overrideSorting = true;
            _comparePopupDepth.sortingOrder = _lastSetDepth + COMPARE_POPUP_OFFSET;
            _exitButtonDepth.overrideSorting = true;
            _exitButtonDepth.sortingOrder = _lastSetDepth + COMPARE_POPUP_OFFSET + 1;
        }

        /// <summary>
        /// Closing the popup switches comparison off for all instances, resets the big icon and
        /// drops the custom seen callback before the base class runs.
        /// </summary>
        protected override void OnDisable()
        {
            IsCompareEnabled = false;
            if (_itemIcon != null)
            {
                _itemIcon.Reset();
            }

            _customMarkItemAsSeen = null;
            base.OnDisable();
        }

        /// <summary>
        /// Docking an orb or an inventory change refreshes the orb slots and stats. A compare
        /// toggle re-syncs the switch, refills the compared pair and shows or hides the popup. The
        /// base handler then runs for every event type, including LocalizationChanged, which has no
        /// case here.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.GlyphDocked:
                case GameEventType.HeroInventoryChanged:
                    SetupOrbSlots();
                    SetupStats();
                    break;
                case GameEventType.GearItemComparePopupStateChanged:
                    SetupCompareSwitch();
                    SetupCompareItems();
                    ShowHideComparePopup();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Uses the parameterless Show and Hide, whereas SetItem and SetupComparePopup pass true.
        /// It reads the property, so the popup is created here if it does not exist yet.
        /// </summary>
        private void ShowHideComparePopup()
        {
            if (IsCompareEnabled)
            {
                ComparePopup.Show();
            }
            else
            {
                ComparePopup.Hide();
            }
        }

        /// <summary>
        /// Refreshes fixed button captions and the level label from the lexicon. The merge-all
        /// caption is left out because SetupCraftAllButton builds it per item.
        /// </summary>
        protected override void UpdateLocalization()
        {
            base.UpdateLocalization();

            _upgradeButton.UpdateContent(Lexicon.GetByTextTag("B_UPGRADE"));
            _boostButton.UpdateContent(Lexicon.GetByTextTag("B_BOOST"));
            _swapButton.UpdateContent(Lexicon.GetByTextTag("B_SWAP"));
            _unequipButton.UpdateContent(Lexicon.GetByTextTag("B_UNEQUIP"));
            _equipButton.UpdateContent(Lexicon.GetByTextTag("B_EQUIP"));
            _buyButton.UpdateContent(Lexicon.GetByTextTag("B_BUY"));
            _mergeButton.UpdateContent(Lexicon.GetByTextTag("B_INVENTORY_BUTTON_TITLE_MERGE"));
            _closeButton.UpdateContent(Lexicon.GetByTextTag("B_CLOSE"));
            _levelLabel.text = Lexicon.GetByTextTag("T_LEVEL_SHORTCUT");
            _goToDivideButton.UpdateContent(Lexicon.GetByTextTag("T_PLACE_FORGE_DIVIDE"));
        }

        /// <summary>
        /// Creates the big icon once under _bigIconParent, then fills it for the current item. In
        /// shard view, the ItemDetailsPart flag chooses whether the icon shows the part or the
        /// finished item. Otherwise the item is treated as discovered unless it came from the
        /// index, where an undiscovered template gets _indexMissingColor. Depth and stat-cut color
        /// are applied last, so SetValues must have set _isStatCut first.
        /// </summary>
        protected override void CreateIcon()
        {
            if (_itemIcon == null)
            {
                _itemIcon = ResourceLoader.CreateBigIcon(_bigIconParent);
            }

            if (Item == null || _itemIcon == null)
            {
                return;
            }

            if (_itemPart != null)
            {
                if (GameMaster.Flags.ItemDetailsPart)
                {
                    _itemIcon.SetItem(_itemPart);
                }
                else
                {
                    _itemIcon.SetItem(Item);
                }
            }
            else
            {
                var hasItemBeenDiscovered = true;
                if (_isSpawnedFromIndex)
                {
                    hasItemBeenDiscovered = Index.HasBeenDiscovered(Item.TemplateID);
                }

                _itemIcon.SetItem(Item, false, hasItemBeenDiscovered ? Color.white : _indexMissingColor);
            }

            _itemIcon.SetDepth(_lastSetDepth);
            _itemIcon.SetupLevelColorForStatCut(_isStatCut);
        }

        /// <summary>
        /// A null parameter clears every field and empties the view, and it still refreshes the
        /// boost badge so an existing badge re-evaluates against no item. Otherwise all fields are
        /// copied before any setup step runs, because each step reads them.
        /// </summary>
        private void SetItem(Parameters parameter)
        {
            if (parameter == null)
            {
                Item = null;

                _onBuy = null;
                _onSwap = null;
                _showRunes = false;
                _itemToBuy = null;
                _showButtons = false;
                _itemPart = null;
                _isSpawnedFromIndex = false;

                SetValues(null);
                _heroProfileID = 0;
                _customMarkItemAsSeen = null;

                SetupBoostBadge();
                return;
            }

            Item = parameter.Item;
            // Runs right after Item is assigned, so a refresh raised here lets the badge's
            // delegate see the new item.
            SetupBoostBadge();

            _itemToBuy = parameter.ItemToBuy;
            _onBuy = parameter.OnBuy;
            _onSwap = parameter.OnSwap;
            _showRunes = parameter.ShowRunes;
            _itemPart = parameter.ItemPart;
            _showButtons = parameter.ShowButtons;
            _heroProfileID = parameter.HeroProfileID;
            _isSpawnedFromIndex = parameter.IsSpawnedFromIndex;
            _customMarkItemAsSeen = parameter.CustomMarkItemAsSeen;

            // The tutorial element receives the slot as an int, falling back to Unknown when Item
            // is null.
            _orbMenuTutorialElement.UserData = (int) (Item?.Slot ?? GearItem.EquipSlot.Unknown);

            // Marks the view as a part view whenever ItemPart was given.
            _isPart = _itemPart != null;

            // The order of these steps matters. SetValues sets the level container and _isStatCut
            // before SetupBuyButton may hide the level again and before CreateIcon and
            // SetupStatCutWarning read the stat cut. The button steps run before
            // SetupAdditionalLabel checks whether upgrade or boost ended up active.
            // SetupBoostLevel appends to the _name text as it stands after SetValues.
            SetValues(parameter.Item);
            SetupValueableText();
            SetupOrbSlots();
            SetupSplitToParts();
            SetupButtonsBasedOnItemState();
            SetupBoostLevel();
            SetupAdditionalLabel();
            SetupPartInfo();
            CreateIcon();
            SetupButtonsContainer();
            SetupStatCutWarning();
            SetupSetName();

            // Reading ComparePopup here creates the popup the first time an item is shown. With
            // comparison off it is hidden at once; otherwise it is refilled for the new item.
            if (ComparePopup != null)
            {
                if (!IsCompareEnabled)
                {
                    ComparePopup.Hide(true);
                }
                else
                {
                    SetupComparePopup();
                }
            }

            // Re-synced after SetupComparePopup, which can switch comparison off when there is no
            // item.
            SetupCompareSwitch();

            SetReducedStatsInfo();
            SetupStatisticsBehaviour();
        }

        /// <summary>
        /// With the boost badge flag off, this only hides an existing badge. With it on, the badge
        /// is created once under _boostBadgeParent, and later calls raise RefreshBoostBadge, one of
        /// the two events passed in its config, instead of building another. The exclamation comes
        /// from IsBoostAbleToBeDone.
        /// </summary>
        private void SetupBoostBadge()
        {
            if (!GameMaster.Flags.IsBoostBadgeEnabled)
            {
                if (_isBoostAvailableBadge != null)
                    global::Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(_isBoostAvailableBadge.gameObject);
                return;
            }

            if (_isBoostAvailableBadge != null)
            {
                GameMaster.Events.Rise(GameEventType.RefreshBoostBadge);
                return;
            }

            _isBoostAvailableBadge = QLBadge.CreateBadge(new QLBadge.Config
            {
                ExclemationDelegate = IsBoostAbleToBeDone,
                Events = new HashSet<GameEventType>
                {
                    GameEventType.RefreshBoostBadge,
                    GameEventType.HeroInventoryChanged
                },
                Parent = _boostBadgeParent
            });
        }

        /// <summary>
        /// Called by the badge, so it reads the flag and Item when it is evaluated rather than when
        /// the badge was made.
        /// </summary>
        private bool IsBoostAbleToBeDone()
        {
            return GameMaster.Flags.IsBoostBadgeEnabled && Item != null && Item.IsAbleToBeBoosted();
        }

        /// <summary>
        /// Optional component: skipped when not assigned, otherwise given the current item, which
        /// may be null.
        /// </summary>
        private void SetupStatisticsBehaviour()
        {
            if (_itemStatisticsBehaviour == null)
            {
                return;
            }

            _itemStatisticsBehaviour.Setup(Item);
        }

        /// <summary>
        /// Pairs the shown item with whatever the hero has equipped in the same slot, passing the
        /// equipped one first. It does nothing when the popup is missing, comparison is off or
        /// there is no item.
        /// </summary>
        private void SetupCompareItems()
        {
            if (ComparePopup == null || !IsCompareEnabled || Item == null)
            {
                return;
            }

            var currItem = GameMaster.Hero.Gear.GetEquippedItemAtSlot(Item.Slot);

            ComparePopup.SetupItems(currItem, Item);
        }

        /// <summary>
        /// The switch shows off whenever the popup could not be created, whatever the static flag
        /// holds.
        /// </summary>
        private void SetupCompareSwitch()
        {
            if (ComparePopup == null)
            {
                _compareSwitch.Value = false;
                return;
            }

            _compareSwitch.Value = IsCompareEnabled;
        }

        /// <summary>
        /// Forces IsCompareEnabled to false when the popup cannot be created or there is no item,
        /// and in the second case also re-syncs the switch and hides the popup at once. Otherwise
        /// it refills the compared pair and shows the popup. OnClickCompareSwitch calls this before
        /// flipping the flag, so it acts on the old value.
        /// </summary>
        private void SetupComparePopup()
        {
            SetupCompareSwitch();

            if (ComparePopup == null)
            {
                IsCompareEnabled = false;
                return;
            }

            if (!IsCompareEnabled || Item == null)
            {
                IsCompareEnabled = false;
                SetupCompareSwitch();
                ComparePopup.Hide(true);
                return;
            }

            SetupCompareItems();

            if (IsCompareEnabled)
            {
                ComparePopup.Show(true);
            }
            else
            {
                ComparePopup.Hide(true);
            }
        }

        /// <summary>
        /// The label starts hidden each time and is shown only for valuable items, with the gold
        /// info text in _goldTextColor.
        /// </summary>
        private void SetupValueableText()
        {
            _goldExpLabel.gameObject.Deactivate();

            if (Item == null)
            {
                return;
            }
            
            if (!Item.IsValuable)
                return;

            _goldExpLabel.gameObject.Activate();
            _goldExpLabel.text = Lexicon.Get(LexiconTags.I_ITEM_POP_GOLD_INFO);
            _goldExpLabel.color = _goldTextColor;
        }

        /// <summary>
        /// Shows the go-to-divide container only for stat-cut items owned by the local hero, which
        /// OnClickGoToDivide then acts on.
        /// </summary>
        private void SetupStatCutWarning()
        {
            if (_goToDivideContainer == null)
                return;
            
            bool isOwned = Item.UserID == GameMaster.Hero.ID;
            _goToDivideContainer.ChangeActive(isOwned && _isStatCut);
        }

        /// <summary>
        /// Registers the four event types that OnGameEvent switches on or passes to the base
        /// handler.
        /// </summary>
        protected override void Awake()
        {
            ListenToEvents(GameEventType.GlyphDocked, GameEventType.HeroInventoryChanged, GameEventType.LocalizationChanged, GameEventType.GearItemComparePopupStateChanged);
            base.Awake();
        }

        /// <summary>
        /// Left empty so the base positioning does not run for this popup. Update below is emptied
        /// the same way.
        /// </summary>
        protected override void UpdatePosition()
        {
        }

        protected override void Update()
        {
        }

        /// <summary>
        /// Returns false so stats are laid out with full names.
        /// </summary>
        protected override bool ShortStatNames()
        {
            return false;
        }

        /// <summary>
        /// The container follows ShowButtons, which defaults to true in Parameters.
        /// </summary>
        private void SetupButtonsContainer()
        {
            _buttonsContainer.ChangeActive(_showButtons);
        }

        /// <summary>
        /// Clears the label and part icon first, then fills them only when neither upgrade nor
        /// boost ended up visible. In shard view it shows owned against required parts: with 7
        /// owned and 10 required, the upper-cased tag text is followed by 7/10, and the part icon
        /// appears. The hero's own valuables instead get the cannot-boost-or-upgrade text.
        /// </summary>
        private void SetupAdditionalLabel()
        {
            _additionalLabel.text = string.Empty;
            _partIcon.gameObject.Deactivate();

            // we have upgrade button or boost button
            // no additional label should be shown
            if (_upgradeButton.gameObject.activeSelf || _boostButton.gameObject.activeSelf) return;

            if (_itemPart != null)
            {
                var ownedItemParts = GameMaster.World.Items.ItemAmount(_itemPart.TemplateID);
                _additionalLabel.text =
                    Lexicon.Get(LexiconTags.I_ITEM_POPUP_OWNED_PARTS).ToUpper() + " " + ownedItemParts + "/" +
                    _itemPart.PartsRequiredCount;
                _partIcon.gameObject.Activate();
            }
            else if (Item != null && Item.IsValuable && Item.Origin == ItemOrigin.Hero)
            {
                _additionalLabel.text = Lexicon.Get(LexiconTags.I_ITEM_POPUP_CANT_BOOST_OR_UPGRADE_THAT_ITEM);
            }
        }

        protected override void SetupBoostLevel()
        {
            // if no item to set up, or its a valuable, rune, part - do not show boost
            // if not boosted, exit
            if (Item == null || Item.IsValuable || Item.IsOrb || Item.IsPart || Item.IsUsable() ||
                _itemPart != null || Item.BoostLevel == 0)
            {
                return;
            }

            // Adds the boost level in green after the name, so a name Sword at boost level 3
            // becomes Sword followed by the color tag and +3.
            _name.text = String.Format("{0} <color=#BBFE58FF>+{1}", _name.text, Item.BoostLevel);
        }

        /// <summary>
        /// On top of the item's own CanSplitToParts rule, splitting is refused in the runes view
        /// and in shard view.
        /// </summary>
        private bool CanSplitItemToParts()
        {
            if (Item == null)
            {
                return false;
            }

            return Item.CanSplitToParts() && !_showRunes && _itemPart == null;
        }

        public void SetupSplitToParts()
        {
            if (_splitToPartsContainer == null)
            {
                return;
            }

            //temp disabling until ready
            if (!GameMaster.Flags.ItemDetailsSplitToPartsContainerEnabled)
            {
                _splitToPartsContainer.Deactivate();
                return;
            }

            // hide for parts, items that are not ours and the runes view
            // if item is equipped - we can't break it down (has to be unequipped first)
            if (_itemPart != null || Item == null || Item.UserID != GameMaster.Hero.ID ||
                _showRunes || Item.IsEquippedAnywhere())
            {
                _splitToPartsContainer.Deactivate();
                return;
            }

            // The container stays visible for the hero's own unequipped items even when they
            // cannot be split; it is then dimmed to half alpha, and OnClickSplitToParts shows an
            // alert instead.
            var canSplitToParts = CanSplitItemToParts();

            _splitToPartsContainer.Activate();
            _splitToPartsCanvasGroup.alpha = canSplitToParts ? 1.0f : 0.50f;
        }

        private void SetupButtonsBasedOnItemState()
        {
            if (Item == null)
            {
                return;
            }

            // The order matters: SetupBuyButton has to run before upgrade, boost and the merge
            // buttons check _buyButton's activeSelf. Those three run after it here, so they see the
            // buy button's state for the current item.
            SetupUnequipButton();
            // SetupBuyButton reads _compareButton.activeSelf to choose its X position, so the
            // compare button is set up before it.
            SetupCompareButton();
            SetupBuyButton();
            SetupUpgradeButton();
            SetupBoostButton();
            SetupSwapButton();
            SetupEquipButton();
            SetupCraftButton();
            SetupCraftAllButton();
            SetupCloseButton();
        }

        /// <summary>
        /// Close is shown exactly when ShowButtons is false, so it replaces the action row rather
        /// than joining it.
        /// </summary>
        private void SetupCloseButton()
        {
            _closeButton.gameObject.ChangeActive(!_showButtons);
        }

        /// <summary>
        /// Hidden outright when another profile is viewed. Otherwise it is shown only for the
        /// hero's own hero-origin items that are not valuable and have no active buy button. It is
        /// enabled unless the item sits in one of the three collections. While a tutorial runs and
        /// the button is enabled, the tutorial element is tagged with the item quality as an int.
        /// </summary>
        private void SetupUpgradeButton()
        {
            if (_heroProfileID != 0)
            {
                _upgradeButton.gameObject.Deactivate();
                return;
            }

            if (Item == null || _heroProfileID != 0)
            {
                _upgradeButton.IsEnabled = false;
            }

            if (QLTutorialManager.Instance.IsAnyTutorialActive() && _upgradeButton.IsEnabled && Item != null)
            {
                _upgradeButtonTutorialElement.UserData = (int)Item.Quality;
            }

            _upgradeButton.gameObject.ChangeActive(Item != null &&
                                                   Item.Origin == ItemOrigin.Hero &&
                                                   !Item.IsValuable &&
                                                   !_buyButton.gameObject.activeSelf &&
                                                   Item.UserID == GameMaster.Hero.ID);
            _upgradeButton.IsEnabled = Item != null && Item.EquippedOn != GearItem.EquipedPlace.Collection1 &&
                                       Item.EquippedOn != GearItem.EquipedPlace.Collection2 &&
                                       Item.EquippedOn != GearItem.EquipedPlace.Collection3;
        }

        /// <summary>
        /// Visibility is first set from the profile check alone. For the local hero with an item,
        /// it is narrowed to the hero's own hero-origin non-valuables with no buy button active.
        /// The button is enabled only for regular gear: not valuable, orb or part, and not shown in
        /// shard view.
        /// </summary>
        private void SetupBoostButton()
        {
            _boostButton.gameObject.ChangeActive(_heroProfileID == 0);

            if (Item == null || _heroProfileID != 0)
            {
                _boostButton.IsEnabled = false;
                return;
            }

            _boostButton.IsEnabled = !Item.IsValuable && !Item.IsOrb && !Item.IsPart && _itemPart == null;
            _boostButton.gameObject.ChangeActive(Item.Origin == ItemOrigin.Hero &&
                                                 !Item.IsValuable &&
                                                 !_buyButton.gameObject.activeSelf &&
                                                 Item.UserID == GameMaster.Hero.ID);
        }

        /// <summary>
        /// Merge appears only for the local hero's own hero-origin shards with no buy button
        /// active. It is enabled once Amount reaches PartsRequiredCount, so 10 of 10 enables it and
        /// 9 of 10 shows it disabled.
        /// </summary>
        private void SetupCraftButton()
        {
            if (_itemPart == null || _heroProfileID != 0 || _itemPart.UserID != GameMaster.Hero.ID)
            {
                _mergeButton.gameObject.Deactivate();
                return;
            }

            _mergeButton.gameObject.ChangeActive(_itemPart != null &&
                                                 _itemPart.Origin == ItemOrigin.Hero &&
                                                 !_buyButton.gameObject.activeSelf);

            _mergeButton.IsEnabled = _itemPart.Amount >= _itemPart.PartsRequiredCount;
        }

        /// <summary>
        /// Merge-all needs at least two full sets: with 10 parts required it appears and is enabled
        /// from Amount 20. Its caption is either the merge-and-boost text or the merge text with
        /// the count of full sets by integer division, so 25 parts at 10 each reads x2.
        /// </summary>
        private void SetupCraftAllButton()
        {
            if (_itemPart == null || _heroProfileID != 0 || _itemPart.UserID != GameMaster.Hero.ID)
            {
                _mergeAllButton.gameObject.Deactivate();
                return;
            }

            _mergeAllButton.gameObject.ChangeActive(
                _itemPart != null &&
                _itemPart.Origin == ItemOrigin.Hero &&
                _itemPart.Amount >= _itemPart.PartsRequiredCount * 2);

            _mergeAllButton.IsEnabled = _itemPart.Amount >= _itemPart.PartsRequiredCount * 2;

            if (GameMaster.Flags.IsMergingToBoostedItemsEnabled)
            {
                _mergeAllButton.UpdateContent(Lexicon.GetByTextTag("B_MERGE_AND_BOOST"));
            }
            else
            {
                var multiplier = _itemPart.Amount / _itemPart.PartsRequiredCount;
                _mergeAllButton.UpdateContent(string.Format("{0} x{1}", Lexicon.GetByTextTag("B_INVENTORY_BUTTON_TITLE_MERGE"), multiplier));
            }

        }

        /// <summary>
        /// Visibility is first set from the profile check, then limited to the hero's own items
        /// that are equipped somewhere, whether on the hero or in a collection.
        /// </summary>
        private void SetupUnequipButton()
        {
            _unequipButton.gameObject.ChangeActive(_heroProfileID == 0);

            if (Item == null || _heroProfileID != 0 || Item.UserID != GameMaster.Hero.ID)
            {
                _unequipButton.gameObject.Deactivate();
                return;
            }

            var equippedSomewhere = Item.EquippedOn != GearItem.EquipedPlace.None;

            _unequipButton.gameObject.ChangeActive(equippedSomewhere);
        }

        /// <summary>
        /// Shown for unequipped items when no buy button is active, and for any item from another
        /// profile or not owned by the hero. A null item hides it.
        /// </summary>
        private void SetupCompareButton()
        {
            if (Item == null)
            {
                _compareButton.gameObject.Deactivate();
                return;
            }

            _compareButton.gameObject.ChangeActive((Item.EquippedOn == GearItem.EquipedPlace.None && !_buyButton.gameObject.activeSelf)
                                                    || _heroProfileID != 0 ||
                                                   !(Item.UserID == GameMaster.Hero.ID));
        }

        /// <summary>
        /// Shown only for the hero's own hero-origin items that are equipped somewhere. OnClickSwap
        /// then picks a replacement for either a hero slot or a collection slot.
        /// </summary>
        private void SetupSwapButton()
        {
            _swapButton.gameObject.ChangeActive(_heroProfileID == 0);

            if (Item == null || _heroProfileID != 0 || Item.UserID != GameMaster.Hero.ID)
            {
                _swapButton.gameObject.Deactivate();
                return;
            }

            _swapButton.gameObject.ChangeActive(Item.Origin == ItemOrigin.Hero &&
                                                !(Item.EquippedOn == GearItem.EquipedPlace.None));
        }

        /// <summary>
        /// Hidden for other profiles and for items the hero does not own. Otherwise it is shown for
        /// unequipped hero-origin items and enabled only for wearable slots, so shards, Giftbox,
        /// Lockbox, glyphs, potions, usables, valuables and Unknown stay disabled. While a tutorial
        /// runs, the tutorial element is tagged with the item quality.
        /// </summary>
        private void SetupEquipButton()
        {
            if (_heroProfileID != 0 || Item.UserID != GameMaster.Hero.ID)
            {
                _equipButton.gameObject.Deactivate();
                return;
            }

            if (Item == null || _heroProfileID != 0)
            {
                _equipButton.IsEnabled = false;
                _equipButton.gameObject.Activate();
            }
            else
            {
                _equipButton.IsEnabled = Item.Origin == ItemOrigin.Hero &&
                                         Item.Slot != GearItem.EquipSlot.ExactShard &&
                                         Item.Slot != GearItem.EquipSlot.Giftbox &&
                                         Item.Slot != GearItem.EquipSlot.Lockbox && Item.Slot != GearItem.EquipSlot.Glyphs && Item.Slot != GearItem.EquipSlot.Potion && Item.Slot != GearItem.EquipSlot.Unknown &&
                                         Item.Slot != GearItem.EquipSlot.Usable &&
                                         Item.Slot != GearItem.EquipSlot.Valuable;
                if (QLTutorialManager.Instance.IsAnyTutorialActive() && _equipButton.IsEnabled)
                {
                    if (_equipButtonTutorialElement != null)
                    {
                        _equipButtonTutorialElement.UserData = (int)Item.Quality;
                    }
                }

                _equipButton.gameObject.ChangeActive(Item.EquippedOn == GearItem.EquipedPlace.None &&
                                                     Item.Origin == ItemOrigin.Hero);
            }
        }

        private void SetupBuyButton()
        {
            // item to buy is not set
            // or item came from heroprofiles(hero to show)
            if (_itemToBuy == null || _heroProfileID != 0)
            {
                _buyButton.gameObject.Deactivate();
                return;
            }

            // hide level when we have options to buy
            _levelContainer.Deactivate();

            // show buy button in all other cases
            _buyButton.gameObject.ChangeActive(_itemToBuy.Origin == ItemOrigin.PremiumShop ||
                                               _itemToBuy.Origin == ItemOrigin.ItemShop);
            
            _buyButton.UpdateContent(Lexicon.GetByTextTag("B_BUY"));
            
            // The gold label is applied when the basic price is positive and the gems label when
            // the premium price is; if both are positive, UpdateContent is called twice with gems
            // last. The amounts shown come from ShopBuyPrice.
            var currency = _itemToBuy.ShopBuyPrice;

            if (_itemToBuy.BuyPrice.Basic > 0)
            {
                _buyButton.UpdateContent(Lexicon.GetByTextTag("B_BUY"),currency.Basic, QLTextIconType.Gold);
            }
            if (_itemToBuy.BuyPrice.Premium > 0)
            {
                _buyButton.UpdateContent(Lexicon.GetByTextTag("B_BUY"),currency.Premium, QLTextIconType.Gems);
            }

            var buttonPos = _buyButton.transform.localPosition;

            // When Compare button is active, the Buy button is moved aside
            buttonPos.x = _compareButton.activeSelf ? BUY_BUTTON_OFFSET_POS_X : BUY_BUTTON_NORMAL_POS_X;
            _buyButton.transform.localPosition = buttonPos;
        }

        /// <summary>
        /// Builds a parts reward from the item, removes the item from the local world, sends a
        /// renew request for its saved ID, then hides the comparison popup and shows the reward.
        /// newPartsReward starts null and is passed by ref to GeneratePartsReward before Show is
        /// called on it. The local removal does not wait for the request.
        /// </summary>
        public void OnClickSplitToParts()
        {
            if (!GameMaster.Flags.ItemDetailsSplitToPartsContainerEnabled)
            {
                return;
            }

            if (!CanSplitItemToParts())
            {
                AlertManager.Instance.ShowAlert("CANT_SPLIT_TO_PARTS");
                return;
            }

            Reward newPartsReward = null;
            Item.GeneratePartsReward(ref newPartsReward);

            var itemRenewSendId = Item.ID;
            GameMaster.World.Items.RemoveItem(Item.ID);

            // backend send
            GameMaster.Network.SendRequest(new CraftingItemRenewRequest(itemRenewSendId, 0, true));
            
            PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
            newPartsReward.Show();
        }

        /// <summary>
        /// Chooses the unequip path by where the item sits: a hero slot is cleared by Slot, and a
        /// collection entry through the collection matching its place. Both paths hide the
        /// comparison popup and then require inventory room, with an alert and overload allowed,
        /// before changing gear. An already unequipped item only logs an error.
        /// </summary>
        public void OnClickUnequip()
        {
            if (Item == null)
            {
                Log.Message(MessageType.Error, "Cant Unequip item is null");
                return;
            }

            switch (Item.EquippedOn)
            {
                case GearItem.EquipedPlace.None:
                    Log.Message(MessageType.Error,
                        "Can't unequp item is unequiped already, item id: " + Item.ID);
                    break;
                case GearItem.EquipedPlace.Hero:
                    PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
                    if (GameMaster.Hero.Gear.IsAbleToAddToInventory(Item.GetInventoryType(), showAlert: true,
                        overload: true))
                        GameMaster.Hero.Gear.UnEquipItem(Item.Slot);
                    break;
                case GearItem.EquipedPlace.Collection1:
                case GearItem.EquipedPlace.Collection2:
                case GearItem.EquipedPlace.Collection3:
                    PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
                    // check if it possible to add item to inventory
                    if (GameMaster.Hero.Gear.IsAbleToAddToInventory(Item.GetInventoryType(), showAlert: true,
                        overload: true))
                    {
                        var collection = HeroGear.GetCollectionByPlace(Item.EquippedOn);
                        GameMaster.Hero.Gear.UnEquipCollectionItem(Item, collection);
                    }

                    break;
            }
        }

        /// <summary>
        /// Hides the comparison popup, equips by ID and raises HeroInventoryChanged only on
        /// success. The equip sound plays either way.
        /// </summary>
        public void OnClickEquip()
        {
            if (Item == null)
            {
                Log.Message(MessageType.Error, "Cant Unequip item is null");
                return;
            }

            PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
            var success = HeroGear.EquipItemID(Item.ID);
            if (success)
            {
                GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
            }

            Audio.PlaySound("hero_equip_armor");
        }

        /// <summary>
        /// An unequipped item only logs a warning and calls _onSwap. For a hero slot it opens the
        /// inventory picker for that slot with single selection, collections disabled and
        /// close-on-pick; a pick equips the chosen ID and closing raises HeroInventoryChanged. In
        /// that case _onSwap runs as soon as the picker opens, not after a choice. Collection items
        /// go to ShowItemsPopupToSwitchInCollection unless their collection type is Unknown.
        /// </summary>
        public void OnClickSwap()
        {
            if (Item == null)
            {
                Log.Message(MessageType.Error, "Cant Unequip item is null");
                return;
            }

            if (Item.EquippedOn == GearItem.EquipedPlace.None)
            {
                Log.Message(MessageType.Warning,
                    "Can't swap item that is not equiped anywhere, item id: " + Item.ID);
                if (_onSwap != null)
                {
                    _onSwap();
                }
                return;
            }

            PopupManager.Instance.HidePopup(PopupType.ItemComaprison);

            if (Item.EquippedOn == GearItem.EquipedPlace.Hero)
            {
                var items = GameMaster.World.Items.GetInventoryItemsForSlot(Item.Slot);

                Action onClosed = delegate
                {
                    GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
                };

                PopupManager.Instance.ShowPopup(PopupType.HeroInventory,
                    new QLHeroInventoryPopupBehaviour.Config
                    {
                        CloseOnSelected = true,
                        HowManyCanBeSelected = 1,
                        ItemsToChoose = items,
                        OnItemSelectedAction = (id) =>
                        {
                            HeroGear.EquipItemID(id);
                        },
                        GearSwap = true,
                        Disable = QLSelectionListBehaviour.DisableFilter.Collections
                    }, null, onClosed);
                if (_onSwap != null)
                {
                    _onSwap();
                }
            }
            else
            {
                var collectionType = Item.GetEquipedOnCollectionType();
                if (collectionType == CollectionsType.Unknown)
                {
                    if (_onSwap != null)
                    {
                        _onSwap();
                    }
                    return;
                }

                ShowItemsPopupToSwitchInCollection();
            }
        }

        /// <summary>
        /// SetupComparePopup runs before the flip, so with the flag off it hides the popup, and
        /// only then does the flag change. Trace: off with an item shown, the popup is hidden, the
        /// flag becomes true and the event shows it. Turning compare on for a level 1 item enables
        /// the basic gears view and turns statistic details off. The raised event makes OnGameEvent
        /// re-sync the switch, items and popup.
        /// </summary>
        public void OnClickCompareSwitch()
        {
            SetupComparePopup();
            IsCompareEnabled = !IsCompareEnabled;

            if (IsCompareEnabled)
            {
                QLCompareItemDetailsPopupBehaviour.AreBasicGearsEnabled = Item != null && Item.Level == 1;

                if (QLCompareItemDetailsPopupBehaviour.AreBasicGearsEnabled)
                {
                    QLCompareItemDetailsPopupBehaviour.AreStatisticDetailsEnabled = false;
                }
            }
            GameMaster.Events.Rise(GameEventType.GearItemComparePopupStateChanged);
        }

        /// <summary>
        /// Opens the upgrade popup with only the item ID. Its result reaches this view through the
        /// inventory events, not through a callback here.
        /// </summary>
        public void OnClickUpgrade()
        {
            if (Item == null)
            {
                return;
            }

            PopupManager.Instance.ShowPopup(PopupType.ItemUpgrade, Item.ID, null, null);
        }
        
        /// <summary>
        /// Disables the boost button while the boost popup is open and re-enables it in the close
        /// callback, unless this popup or the button has been destroyed by then.
        /// </summary>
        public void OnClickBoost()
        {
            _boostButton.IsEnabled = false;

            PopupManager.Instance.ShowPopup(PopupType.ItemBoost, Item.ID, null, delegate
            {
                if (this.Destroyed() || _boostButton.Destroyed())
                    return;

                _boostButton.IsEnabled = true;
            });
        }
        
        /// <summary>
        /// Checks funds against ShopBuyPrice. When the hero is short, it shows either the
        /// not-enough-resources popup for the gold template or a plain alert, depending on the
        /// flag, and stops.
        /// </summary>
        public void OnClickBuy()
        {
            if (_itemToBuy == null)
            {
                return;
            }

            var currency = _itemToBuy.ShopBuyPrice;
            if (currency == null)
            {
                GLog.Warning("Item to buy is not null but there is no currency in it tplID:", _itemToBuy.TemplateID);
            }

            if (!GameMaster.Hero.Stats.Money.IsEnough(currency))
            {
                if (GameMaster.Flags.NotEnoughResourcesPopupEnabled)
                {
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughResourcesPopup, GameMaster.World.Config.GoldTplId);
                }
                else
                {
                    AlertManager.Instance.ShowAlert(LexiconTags.I_NEED_MORE_MONEY);
                }
                return;
            }

            PopupManager.Instance.HidePopup(PopupType.ItemComaprison);

            // Maps origin to a shop type. An Unknown origin logs and returns before any money is
            // spent; origins with no case keep ShopType.Unknown.
            var shopType = ShopType.Unknown;
            switch (_itemToBuy.Origin)
            {
                case ItemOrigin.PremiumShop:
                    shopType = ShopType.Premium;
                    break;
                case ItemOrigin.ItemShop:
                    shopType = ShopType.Item;
                    break;
                case ItemOrigin.Unknown:
                    Log.Message(MessageType.Error, "Tried to buy item but origin is unkown");
                    return;
            }

            // The owner ID is read before the shop item may be removed from the world, and it is
            // what the buy request sends.
            var ownerId = _itemToBuy.Owner;
            var itemName = _itemToBuy.Name;
            var origin = _itemToBuy.Origin;

            // Money is spent locally before the request goes out.
            GameMaster.Hero.Stats.SpendMoney(currency);

            // give item to hero and remove it from shop (so its not available later)
            if (_itemToBuy.Origin == ItemOrigin.PremiumShop)
            {
                //if he has it, just add amount
                var usableItem = GameMaster.Hero.Gear.GetUsableItem(_itemToBuy.Effect);
                // A premium purchase raises the amount of the usable the hero already holds with
                // the same effect, and the shop item is left in place. Other purchases remove the
                // shop object.
                if (usableItem != null)
                {
                    GameMaster.World.Items.ChangeItemAmount(usableItem, 1);
                }
            }
            else
            {
                GameMaster.World.Items.RemoveObject(_itemToBuy);
            }

            GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);

            // remove current popup after item bought
            if (_onBuy != null)
            {
                _onBuy();
            }

            Audio.PlaySound("shop_buy", 0f, true);

            // backend
            GameMaster.Network.SendRequest(new ShopBuyRequest(shopType, ownerId, 1));
        }

        /// <summary>
        /// Disables merge until SetupCraftButton runs again, and opens the shard merge popup with
        /// the part ID under the item key.
        /// </summary>
        public void OnClickCraft()
        {
            if (_itemPart == null)
            {
                return;
            }

            _mergeButton.IsEnabled = false;

            PopupManager.Instance.ShowPopup(PopupType.ShardMerge, new Dictionary<string, object>
            {
                {"item", _itemPart.ID}
            }, null, null);
        }

        /// <summary>
        /// Sends craftAndMerge when merging into boosted items is enabled, otherwise craftAll,
        /// matching the caption SetupCraftAllButton chose.
        /// </summary>
        public void OnClickCraftAll()
        {
            if (_itemPart == null)
            {
                return;
            }

            if (GameMaster.Flags.IsMergingToBoostedItemsEnabled)
            {
                PopupManager.Instance.ShowPopup(PopupType.ShardMerge, new Dictionary<string, object>
                    {
                        {"item", _itemPart.ID},
                        {"craftAndMerge", true}
                    }, null,
                    null);
                return;
            }

            PopupManager.Instance.ShowPopup(PopupType.ShardMerge, new Dictionary<string, object>
            {
                {"item", _itemPart.ID},
                {"craftAll", true},
            }, null, null);
        }

        public void OnClickClose()
        {
            PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
        }

        /// <summary>
        /// The static InitialItemID is set before the screen switch and reset to 0 if the switch
        /// fails. The comparison popup closes only on success.
        /// </summary>
        public void OnClickGoToDivide()
        {
            if (Item == null)
            {
                return;
            }

            QLDividePanelBehaviour.InitialItemID = Item.ID;
            var showSuccessful = GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeDivide);
            if (showSuccessful)
            {
                PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
            }
            else
            {
                QLDividePanelBehaviour.InitialItemID = 0;
            }
        }

        public void OnClickInfoCombine()
        {
        }

        public void OnClickInfoSkill()
        {
        }

        /// <summary>
        /// The base values are set first. A null item hides the level, and no stat cut or seen
        /// marking happens. Stat-cut example: level 5 in Collection2 gives true, while level 1, or
        /// any level in Collection3, gives false.
        /// </summary>
        protected override void SetValues(GearItem item)
        {
            base.SetValues(item);

            if (item == null)
            {
                _levelContainer.Deactivate();
                return;
            }

            // show level only for regular items when buttons are shown
            _levelContainer.ChangeActive(_itemPart == null &&
                                          !Item.IsValuable &&
                                          !Item.IsPart &&
                                          _showButtons);

            // if item does not have level one and is stat-cut mark it
            _isStatCut = item.Level > 1 && (item.EquippedOn == GearItem.EquipedPlace.Collection1 ||
                                            item.EquippedOn == GearItem.EquipedPlace.Collection2);

            //check if its visible
            var rt = gameObject.transform as RectTransform;
            // Marking as seen happens only when the popup's rect contains screen point (0.5, 0.5),
            // checked with no camera argument. The custom callback receives the part when there is
            // one, while the default path marks the item.
            if (rt != null &&
                RectTransformUtility.RectangleContainsScreenPoint(rt, new Vector2(0.5f, 0.5f)))
            {
                if (_customMarkItemAsSeen != null)
                {
                    _customMarkItemAsSeen(_itemPart ?? item);
                }
                else
                {
                    item.MarkSeen();
                }
            }
        }

        private void SetupPartInfo()
        {
            // The part info block follows shard view alone, independent of the buttons.
            _partInfo.ChangeActive(_itemPart != null);
        }

        /// <summary>
        /// Entry point for the popup parameter: null or any object that is not a Parameters clears
        /// the view through SetItem(null).
        /// </summary>
        public void SetupContent(object parameter)
        {
            if (!(parameter is Parameters))
            {
                SetItem(null);
                return;
            }

            SetItem((Parameters) parameter);
        }

        private void ShowPopupForSelectedOrbs(List<GearItem> orbsToShow)
        {
            // Opens the orb dock popup limited to one slot, the shown item's slot, listing only
            // the given orbs.
            var setup = new QLOrbEnhancePopupBehaviour.Setup
            {
                OneSlotOnly = true,
                MainGlyph = 0,
                Slot = Item.Slot,
                GlyphsToShow = orbsToShow
            };

            PopupManager.Instance.ShowPopup(PopupType.OrbDock, setup);
        }

        /// <summary>
        /// Every slot is reset first, then orbs are placed by type: index 0 health, 1 attack, 2
        /// defence, so _orbSlots needs at least three entries. Orbs come from the local world for
        /// the hero, or from HeroProfileItems for another profile. ResetSlot and Setup both receive
        /// whether the local hero is viewed, and each slot also gets the IDs of all docked orbs. If
        /// two docked orbs share a type, the later one ends up in the slot.
        /// </summary>
        public void SetupOrbSlots()
        {
            // Reset all slots first - we don't kow which are active and which nope
            for (int i = 0, size = _orbSlots.Count; i < size; i++)
            {
                _orbSlots[i].ResetSlot(_heroProfileID == 0);
            }

            // Orb container in not visible
            if (Item == null || !_showRunes)
            {
                _orbsContainer.gameObject.Deactivate();
                return;
            }

            _orbsContainer.gameObject.ChangeActive(_showRunes);

            //fill only if active
            var dockedOrbs = new List<GearItem>();
            if (_heroProfileID == 0)
            {
                dockedOrbs = GameMaster.World.Items.GetDockedGlyphs(Item.Slot);
            }
            else
            {
                dockedOrbs = GameMaster.World.HeroProfileItems.GetDockedOrbs(_heroProfileID, Item.Slot);
            }


            List<long> listOfOrbs = dockedOrbs.Select(x => x.ID).ToList();

            for (int i = 0, size = dockedOrbs.Count; i < size; i++)
            {
                switch (dockedOrbs[i].GetOrbType())
                {
                    case GearItem.StatType.Health:
                        _orbSlots[0].Setup(dockedOrbs[i], _heroProfileID == 0, listOfOrbs);
                        break;
                    case GearItem.StatType.Attack:
                        _orbSlots[1].Setup(dockedOrbs[i], _heroProfileID == 0, listOfOrbs);
                        break;
                    case GearItem.StatType.Defence:
                        _orbSlots[2].Setup(dockedOrbs[i], _heroProfileID == 0, listOfOrbs);
                        break;
                }
            }
        }

        private static bool IsSlotUnlocked()
        {
            // When orbs are locked, the locked-feature info is shown as a side effect and false is
            // returned.
            var isUnlocked = GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Orbs);

            if (!isUnlocked)
            {
                GameMaster.World.FeaturesUnlock.ShowLockedInfo(FeatureType.Orbs);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Offers only undocked health orbs from the inventory. With none left, an alert is shown
        /// instead of an empty popup.
        /// </summary>
        public void OnClickEmptyHealthOrb()
        {
            if (!IsSlotUnlocked()) return;

            var inventoryOrbs = GameMaster.Hero.Gear.GetInventoryOrbsOfType(GearItem.StatType.Health);
            inventoryOrbs = inventoryOrbs.Where(x => !x.IsDocked).ToList();

            if (inventoryOrbs.Count <= 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_DONT_HAVE_ORB_ALERT);
                return;
            }

            ShowPopupForSelectedOrbs(inventoryOrbs);
        }

        /// <summary>
        /// Same flow as the health handler, for attack orbs.
        /// </summary>
        public void OnClickEmptyAttackOrb()
        {
            if (!IsSlotUnlocked()) return;

            var inventoryOrbs = GameMaster.Hero.Gear.GetInventoryOrbsOfType(GearItem.StatType.Attack);
            inventoryOrbs = inventoryOrbs.Where(x => !x.IsDocked).ToList();

            if (inventoryOrbs.Count <= 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_DONT_HAVE_ORB_ALERT);
                return;
            }

            ShowPopupForSelectedOrbs(inventoryOrbs);
        }

        /// <summary>
        /// Same flow as the health handler, for defence orbs.
        /// </summary>
        public void OnClickEmptyDefenceOrb()
        {
            if (!IsSlotUnlocked()) return;

            var inventoryOrbs = GameMaster.Hero.Gear.GetInventoryOrbsOfType(GearItem.StatType.Defence);
            inventoryOrbs = inventoryOrbs.Where(x => !x.IsDocked).ToList();

            if (inventoryOrbs.Count <= 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_DONT_HAVE_ORB_ALERT);
                return;
            }

            ShowPopupForSelectedOrbs(inventoryOrbs);
        }

        /// <summary>
        /// Opens the collection gear chooser for the item's collection and slot, with the current
        /// item preselected and the slot's stat type taken from config. ItemSelected handles the
        /// confirmed choice.
        /// </summary>
        private void ShowItemsPopupToSwitchInCollection()
        {
            if (Item == null)
            {
                return;
            }

            var collectionType = Item.GetEquipedOnCollectionType();
            var slotType = GameMaster.World.Config.GetCollectionSlotType(collectionType, Item.CollectionSlot);
            PopupManager.Instance.ShowPopup(PopupType.CollectionChooseGear,
                new QLCollectionChooseItemPopupBehaviour.Config
                {
                    Item = Item,
                    SelectOption = QLSelectionListBehaviour.SelectOption.Single,
                    OnConfirmItem = ItemSelected,
                    CollectionsType = collectionType,
                    SlotNumber = Item.CollectionSlot,
                    SelectedItems = new List<long>() {Item.ID},
                    StatType = slotType,
                });
        }

        /// <summary>
        /// Looks the chosen ID up in the world, then puts it into the shown item's collection slot.
        /// _onSwap runs only once AddToCollection reports it has finished.
        /// </summary>
        private void ItemSelected(long id)
        {
            var item = GameMaster.World.Items.GetItem(id);
            if (item == null)
            {
                Log.Message(MessageType.Warning, "selected null item, id: " + id);
                return;
            }

            if (Item.GetEquipedOnCollectionType() == CollectionsType.Unknown)
            {
                Log.Message(MessageType.Warning, "Can't switch item for unkown collection type");
                return;
            }

            GameMaster.Hero.Gear.AddToCollection(item, Item,
                Item.GetEquipedOnCollectionType(), Item.CollectionSlot,
                onFinish: delegate
                {
                    if (_onSwap != null)
                    {
                        _onSwap();
                    }
                });
        }

        /// <summary>
        /// Uses the same rule as _isStatCut: level above 1 in Collection1 or Collection2. With no
        /// label or no item it returns before touching the label, so the label keeps its previous
        /// visibility.
        /// </summary>
        private void SetReducedStatsInfo()
        {
            bool isReducedStatsInfoVisible = false;

            if (_reducedStatsInfo == null || Item == null)
            {
                return;
            }

            if (Item.EquippedOn == GearItem.EquipedPlace.Collection1 ||
                Item.EquippedOn == GearItem.EquipedPlace.Collection2)
            {
                if (Item.Level > 1)
                {
                    isReducedStatsInfoVisible = true;
                }
            }

            _reducedStatsInfo.text = Lexicon.GetByTextTag("I_ITEM_POPUP_REDUCED_STATS_INFO");
            _reducedStatsInfo.gameObject.ChangeActive(isReducedStatsInfoVisible);
        }
        
        /// <summary>
        /// Does what OnDisable does for comparison and the icon, but keeps the custom seen
        /// callback.
        /// </summary>
        public void Reset()
        {
            IsCompareEnabled = false;
            if (_itemIcon != null)
            {
                _itemIcon.Reset();
            }
        }

        /// <summary>
        /// Input for SetupContent. ShowButtons defaults to true, and HeroProfileID 0 means the
        /// local hero's own gear.
        /// </summary>
        public class Parameters
        {
            public GearItem Item;

            public GearItem ItemToBuy;
            /// <summary>
            /// ItemToBuy turns on the buy flow. ItemPart switches the popup into shard view, with
            /// the merge buttons and the owned-parts label.
            /// </summary>
            public GearItem ItemPart;

            public Action OnBuy;
            public Action OnSwap;

            public bool ShowPagination;
            public bool ShowButtons = true;
            public bool Swipeable;
            public bool ShowRunes;
            public List<long> ItemsList;
            public long HeroProfileID;
            public bool InCollection;
            public GetItem CustomItemProvider;
            public bool IsSpawnedFromIndex;
            public Action<GearItem> CustomMarkItemAsSeen;
        }
    }
}
