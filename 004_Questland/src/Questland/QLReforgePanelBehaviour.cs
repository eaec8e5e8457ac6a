/*
 * Runs the screen where a hero re-rolls gear: it lists equipped items and two collections as menu
 * buttons, tracks one selected item, and sends single, ×10 or ×50 reforge requests paid in reforge
 * currency plus gold or gems. Enabling the panel rebuilds the item lists, picks the selected item,
 * works out how many attempts the hero can afford and refreshes the buttons. A ReforgeResult game
 * event stores the pending result, opens the accept tab and starts the item animation. The Yes and
 * No buttons then keep or drop that result. Flags set during the reforge and save animations stop
 * the item view from being redrawn until the animation-finished callbacks clear them.
 */
using DataEntity;

using Tornelia.Stone;
using Tornelia.Stone.Extensions;

using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
namespace Questland
{
    /// <summary>
    /// Handles all reforged operations
    /// </summary>

    public class QLReforgePanelBehaviour : GenericPanel
    {
        //Private Fields

        //Animator Bool Names
        private const string ACCEPT_TAB_ANIMATOR_BOOL_IS_VISIBLE = "IsVisible";

        //Animator Trigger Names
        private const string ACCEPT_TAB_RESET = "Reset";

        [SerializeField]
        private QLSelectedReforgeItemBehaviour _selectedItemBehaviour;
        [SerializeField]
        private QLButtonLoader _buttonReforge;
        [SerializeField]
        private QLButtonLoader _buttonReforgeX10;
        [SerializeField]
        private QLButtonLoader _buttonReforgeX50;
        [SerializeField]
        private QLButtonLoader _buttonYES;
        [SerializeField]
        private QLButtonLoader _buttonNO;
        [SerializeField]
        private Button _forPremiumSelectButton;
        [SerializeField]
        private Button _forGoldSelectButton;
        [SerializeField]
        private SwitchBehaviour _forGoldSwitch;
        [SerializeField]
        private SwitchBehaviour _forPremiumSwitch;
        [SerializeField]
        private QLReforgeGearItemMenuButton _buttonPrefab;
        [SerializeField]
        private ParticleSystem _rays;
        [SerializeField]
        private ScrollRectEx _scrollForMenu;
        [SerializeField]
        private QLGrid _gridForMenu;
        [SerializeField]
        private List<QLReforgeFollowableTab> _followableTabs;
        [SerializeField]
        private HorizontalLayoutGroup _buttonsLayoutsGroup;
        [SerializeField]
        private TextMeshProUGUI _requiredGoldLabel;
        [SerializeField]
        private TextMeshProUGUI _requiredPremiumLabel;
        [SerializeField]
        private List<TextMeshProUGUI> _requiredReforgeCurrencyLabels;

        /// <summary>
        /// AcceptTabShow, AcceptTabHide and AcceptTabReset drive this animator; the accept tab is
        /// where a pending reforge result is kept or dropped.
        /// </summary>
        [Header("Accept Tab")]
        [SerializeField]
        private QLButtonLoader _acceptResultButton;
        [SerializeField]
        private QLButtonLoader _declainResultButton;
        [SerializeField]
        private Animator _acceptTabAnimator;

        /// <summary>
        /// Shown only for a selected item that is not equipped and has a level above 1; see
        /// SetupDivideInformation.
        /// </summary>
        [Header("Collection Level blocker")]
        [SerializeField]
        private QLButtonLoader _goToDivideButton;
        [SerializeField]
        private GameObject _divideInformationBlocker;

        [Header("Lexicon Tags")]
        [SerializeField]
        private string _textSubscriptionRequired;

        /// <summary>
        /// Result waiting for Yes or No: set by the ReforgeResult event, cleared by Yes, No,
        /// ChangeItem and OnEnable. While it is set, picking another item asks for confirmation
        /// first.
        /// </summary>
        private ReforgeResult _result;
        /// <summary>
        /// Static, so the choice survives the panel being disabled and enabled again;
        /// SetupInitialItem reuses it if the item is still in one of the three lists.
        /// </summary>
        private static long _selectedItemId;

        /// <summary>
        /// Items per menu group, rebuilt by SetupItemsToChoose; SetupMenuButtons creates one button
        /// per entry.
        /// </summary>
        private readonly List<GearItem> HeroGearItems = new List<GearItem>();
        private readonly List<GearItem> HeroCollection1 = new List<GearItem>();
        private readonly List<GearItem> HeroCollection2 = new List<GearItem>();

        /// <summary>
        /// Buttons now in use for each group; SetupMenuButtons moves them all into NotUsedButtons
        /// and clears these lists before filling them again.
        /// </summary>
        private readonly List<QLReforgeGearItemMenuButton> HeroGearButtons = new List<QLReforgeGearItemMenuButton>();
        private readonly List<QLReforgeGearItemMenuButton> HeroCollection1Buttons = new List<QLReforgeGearItemMenuButton>();
        private readonly List<QLReforgeGearItemMenuButton> HeroCollection2Buttons = new List<QLReforgeGearItemMenuButton>();
        /// <summary>
        /// Pool of deactivated buttons that GetButton reuses before it creates a new one from the
        /// prefab.
        /// </summary>
        private readonly List<QLReforgeGearItemMenuButton> NotUsedButtons = new List<QLReforgeGearItemMenuButton>();

        private static GearItem _selectedItem;
        /// <summary>
        /// Static payment mode: true pays with gems, false pays with gold. It survives re-enabling
        /// the panel.
        /// </summary>
        private static bool _isForPremium;

        /// <summary>
        /// While true, RefreshInventory does nothing, so an inventory change during the save
        /// animation cannot replace the item view. OnSaveAnimationFinished clears it.
        /// </summary>
        private bool _isAnimatingSave;
        /// <summary>
        /// While true, SetupSelectedItem does nothing, so the item view keeps showing the animated
        /// result. OnReforgeAnimationFinished and ChangeItem clear it.
        /// </summary>
        private bool _isAnimatingReforge;

        /// <summary>
        /// Number of attempts, up to 50, the hero can afford in the current mode.
        /// SendReforgeRequest clamps it to the number actually sent.
        /// </summary>
        private int _possibleReforges;
        /// <summary>
        /// Each of the three flags is set only when not even one attempt is affordable, and each
        /// names the resource that ran out first.
        /// </summary>
        private bool _notEnoughGold;
        private bool _notEnoughPremium;
        private bool _notEnoughReforgeCurrency;

        private const int REFORGE_X10_MAX_COUNT = 10;
        private const int REFORGE_X50_MAX_COUNT = 50;

        //Override

        public override Rect BackButtonRect()
        {
            return new Rect(-123f, -3f, -193f, -58f);
        }

        //Unity

        protected override void Awake()
        {
            // Subscribes to the two event types that OnGameEvent handles.
            ListenToEvents(GameEventType.ReforgeResult, GameEventType.HeroInventoryChanged);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.ReforgeResult:
                    // The 'as' cast leaves _result null if the parameter is not a ReforgeResult;
                    // AnimateReforge then logs a warning and does nothing.
                    _result = gameEvent.Parameter as ReforgeResult;

                    SetupYesNoButtons();
                    AnimateReforge();
                    break;
                case GameEventType.HeroInventoryChanged:
                    RefreshInventory();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            // Order matters: the item lists must be built before SetupInitialItem checks
            // membership, and Setup needs the selected item before it builds the switches, buttons
            // and menu.
            AcceptTabReset();
            _result = null;
            SetupItemsToChoose();
            SetupInitialItem();
            Setup();
            SetupLabels();
            SetupYesNoButtons();
            ScrollMenuToSelectedItem();

            base.OnEnable();
        }

        /// <summary>
        /// Picks the first button, across equipped, Collection1 and Collection2 in that order,
        /// whose IsActive() returns true. Two frames later it sets the horizontal scroll to that
        /// button's index over (count − 1); for example, the 4th of 7 buttons gives 3/6 = 0.5.
        /// </summary>
        private void ScrollMenuToSelectedItem()
        {
            List<QLReforgeGearItemMenuButton> tmpList = new List<QLReforgeGearItemMenuButton>();
            tmpList.AddRange(HeroGearButtons);
            tmpList.AddRange(HeroCollection1Buttons);
            tmpList.AddRange(HeroCollection2Buttons);

            int selectedButtonNumber = 0;

            for (int a = 0, c = tmpList.Count; a < c; a++)
            {
                if (tmpList[a].IsActive())
                {
                    selectedButtonNumber = a;
                    break;
                }
            }

            // Registered with this panel as creator, so RemoveDelayedJobByCreator in
            // SendReforgeRequest and OnDisable cancels it if it has not run yet.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                _scrollForMenu.horizontalNormalizedPosition = (float)selectedButtonNumber / (tmpList.Count - 1);
            }, this));
        }

        private void SetupLabels()
        {
            // Every label in the list shows the same per-attempt reforge-currency cost from the
            // config.
            for (int a = 0, c = _requiredReforgeCurrencyLabels.Count; a < c; a++)
            {
                _requiredReforgeCurrencyLabels[a].text = QLTextIconGetter.GetIconString(QLTextIconType.ReforgeCurrency) + " x" + GameMaster.World.Config.ReforgePointCost;
            }

            _requiredGoldLabel.text = QLTextIconGetter.GetIconString(QLTextIconType.Gold) + " x" + GameMaster.World.Config.PriceReforgeBasic;
            _requiredPremiumLabel.text = QLTextIconGetter.GetIconString(QLTextIconType.Gems) + " x" + GameMaster.World.Config.PriceReforgePremium;
        }

        private void RefreshInventory()
        {
            // Skipped during the save animation; OnSaveAnimationFinished redraws the item
            // afterwards.
            if (_isAnimatingSave)
            {
                return;
            }

            SetupItemsToChoose();
            SetupInitialItem();
            SetupSelectedItem();
        }

        private void AnimateReforge()
        {
            // Can happen when the event parameter was not a ReforgeResult.
            if (_result == null)
            {
                Log.Message(MessageType.Warning, "Cant animate reforge result because result is null");
                return;
            }

            // Blocks SetupSelectedItem until OnReforgeAnimationFinished is called back by the item
            // behaviour.
            _isAnimatingReforge = true;
            AcceptTabShow();
            _selectedItemBehaviour.AnimateReforge(_result);
        }

        private void SetupInitialItem()
        {
            // Reuses the stored id only if the item still exists and is in one of the three lists.
            // Otherwise it falls back to the first equipped item, then the first Collection1 item,
            // then the first Collection2 item. If all three lists are empty, _selectedItem stays
            // null and the stored id is left unchanged.
            _selectedItem = null;
            if (_selectedItemId >= 0)
            {
                _selectedItem = GameMaster.World.Items.GetItem(_selectedItemId);
            }

            if (_selectedItem != null)
            {
                if (HeroGearItems.Contains(_selectedItem) || HeroCollection1.Contains(_selectedItem) || HeroCollection2.Contains(_selectedItem))
                {
                    return;
                }
            }

            if (HeroGearItems.Count > 0)
            {
                _selectedItem = HeroGearItems[0];
                _selectedItemId = _selectedItem.ID;
            }
            else if (HeroCollection1.Count > 0)
            {
                _selectedItem = HeroCollection1[0];
                _selectedItemId = _selectedItem.ID;
            }
            else if (HeroCollection2.Count > 0)
            {
                _selectedItem = HeroCollection2[0];
                _selectedItemId = _selectedItem.ID;
            }
        }

        /// <summary>
        /// Recounts affordability before the buttons and menu are built, since both depend on it.
        /// RefreshInventory rebuilds the lists and selection unless a save animation is running.
        /// </summary>
        private void Setup()
        {
            CountPossibleReforges();
            RefreshInventory();
            SetupSelectedItem();
            SetupSwitches();
            SetupButtons();
            SetupMenuButtons();
            SetupDivideInformation();
        }

        private void SetupDivideInformation()
        {
            // Example: a Collection1 item at level 3 shows the blocker with a button to the divide
            // screen. The same item while equipped, or any item at level 1, hides it.
            if (_selectedItem == null || HeroGearItems.Contains(_selectedItem) || _selectedItem.Level <= 1)
            {
                _divideInformationBlocker.Deactivate();
            }
            else
            {
                _goToDivideButton.SetContentType(QLButtonContentType.Normal);

                _goToDivideButton.UpdateContent(Lexicon.GetByTextTag("I_GO_TO", Lexicon.GetByTextTag("T_PLACE_FORGE_DIVIDE")));
                _divideInformationBlocker.Activate();
            }
        }

        public void OnClickGoToDivideButton()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeDivide);
        }

        private void SetupSelectedItem()
        {
            if (_isAnimatingReforge)
            {
                return;
            }

            // Passes the two animation-finished callbacks, which clear the animation flags.
            _selectedItemBehaviour.SetupItem(_selectedItem, OnReforgeAnimationFinished, OnSaveAnimationFinished);
        }

        private void SetupItemsToChoose()
        {
            HeroGearItems.Clear();
            HeroCollection1.Clear();
            HeroCollection2.Clear();

            Dictionary<GearItem.EquipSlot, GearItem> tmpEquippedGearItems = GameMaster.Hero.Gear.GetAllEquippedItems();

            if (tmpEquippedGearItems != null)
            {
                // Equipped items are ordered by their slot sort value, so the equipped group
                // follows slot order.
                HeroGearItems.AddRange(tmpEquippedGearItems.Values);
                HeroGearItems.Sort((x, y) =>
                {
                    return x.GetSortValueByEquippedSlot().CompareTo(y.GetSortValueByEquippedSlot());
                });
            }

            var tmpHeroCollection = GameMaster.Hero.Gear.GetCollection(CollectionsType.Collection1);
            if (tmpHeroCollection.Count > 0)
            {
                HeroCollection1.AddRange(tmpHeroCollection);
            }

            tmpHeroCollection = GameMaster.Hero.Gear.GetCollection(CollectionsType.Collection2);
            if (tmpHeroCollection.Count > 0)
            {
                HeroCollection2.AddRange(tmpHeroCollection);
            }
        }

        private void SetupSwitches()
        {
            SetupForGoldSwitchButton();
            SetupForPremiumSwitchButton();
        }

        /// <summary>
        /// Only the button for the mode not in use is clickable. In gold mode the gold button is
        /// disabled and the premium button can be clicked to switch.
        /// </summary>
        private void SetupForGoldSwitchButton()
        {
            _forGoldSelectButton.interactable = _isForPremium;
            _forGoldSwitch.Value = !_isForPremium;
        }

        private void SetupForPremiumSwitchButton()
        {
            _forPremiumSelectButton.interactable = !_isForPremium;
            _forPremiumSwitch.Value = _isForPremium;
        }

        private void SetupButtons()
        {
            _buttonReforge.UpdateContent(Lexicon.GetByTextTag("T_REFORGE"));
            // Fills the count into the lexicon text, giving a label for 10 attempts.
            _buttonReforgeX10.UpdateContent(Lexicon.GetByTextTag("B_REFORGE_X10", new object[] { REFORGE_X10_MAX_COUNT }));

            if (_buttonReforgeX50 != null)
            {
                _buttonReforgeX50.UpdateContent(Lexicon.GetByTextTag("B_REFORGE_X10", new object[] { REFORGE_X50_MAX_COUNT }));
                // The ×50 button is enabled only with an active Basic subscription. Otherwise
                // OnClickReforgeX50Disabled is the click path.
                _buttonReforgeX50.IsEnabled = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
                _buttonReforgeX50.SetSubscriptionIcon(true);
                _buttonReforgeX50.gameObject.ChangeActive(true);
            }

            // Re-enables the menu buttons that SendReforgeRequest disabled and refreshes their
            // reforge-point display.
            SetMenuButtonsActive();
            RefreshButtonsLayout();
        }

        /// <summary>
        /// Forces the horizontal layout group to recompute its children now, so button widths that
        /// changed with the new texts are applied at once.
        /// </summary>
        private void RefreshButtonsLayout()
        {
            if (_buttonsLayoutsGroup == null)
            {
                return;
            }

            _buttonsLayoutsGroup.CalculateLayoutInputHorizontal();
            _buttonsLayoutsGroup.SetLayoutHorizontal();
        }

        private void CountPossibleReforges()
        {
            _possibleReforges = 0;
            _notEnoughGold = false;
            _notEnoughPremium = false;
            _notEnoughReforgeCurrency = false;

            // With no reforge currency at all, only the currency flag is set and the count stays
            // 0.
            int reforgeCurrencyAmount = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.ItemReforgeCurrencyTplId);
            if (reforgeCurrencyAmount <= 0)
            {
                _notEnoughReforgeCurrency = true;
                return;
            }

            int tmpNeededGold = 0;
            int tmpNeededPremium = 0;
            int tmpNeededReforgeCurrency = 0;
            // Adds one attempt's cost per step, up to 50, and stops at the first resource that
            // would go short. Example: point cost 5 and 12 currency gives 5 and 10 as affordable,
            // then 15 > 12 stops at 2 attempts with no flag set. If the first step already fails,
            // the matching flag is set. Gems are checked only in premium mode and gold only in
            // gold mode.
            for (int a = 1, c = REFORGE_X50_MAX_COUNT; a <= c; a++)
            {
                tmpNeededPremium += GameMaster.World.Config.PriceReforgePremium;
                tmpNeededGold += GameMaster.World.Config.PriceReforgeBasic;
                tmpNeededReforgeCurrency += GameMaster.World.Config.ReforgePointCost;

                if (tmpNeededReforgeCurrency > reforgeCurrencyAmount)
                {
                    _notEnoughReforgeCurrency = _possibleReforges == 0;
                    break;
                }
                else if (_isForPremium && GameMaster.Hero.Stats.Money.Premium < tmpNeededPremium)
                {
                    _notEnoughPremium = _possibleReforges == 0;
                    break;
                }
                else if (!_isForPremium && GameMaster.Hero.Stats.Money.Basic < tmpNeededGold)
                {
                    _notEnoughGold = _possibleReforges == 0;
                    break;
                }
                else
                {
                    _possibleReforges++;
                }
            }
        }

        // Animation End Events

        private void OnReforgeAnimationFinished()
        {
            // The reforge animation has ended, so the buttons and item view can be refreshed;
            // SetupSelectedItem would return early if this flag were still set.
            _isAnimatingReforge = false;
            SetupButtons();
            SetupSelectedItem();
        }

        private void OnSaveAnimationFinished()
        {
            _isAnimatingSave = false;
            SetupSelectedItem();
            SetupButtons();
        }

        // SwitchButtons

        public void OnClickSwitch()
        {
            // The other mode has different costs, so the count and flags are worked out again
            // before the buttons are refreshed.
            _isForPremium = !_isForPremium;
            CountPossibleReforges();
            SetupSwitches();
            SetupButtons();
        }

        // ReforgeButtons

        public void OnClickReforge()
        {
            // Checks run in this order: affordability shows a currency alert, a missing item
            // returns silently, and an item with no reforge points shows its own alert.
            if (_possibleReforges < 1)
            {
                ShowAlertAboutNotEnoughCurrency();
                return;
            }

            if (_selectedItem == null)
            {
                return;
            }

            if (_selectedItem.ReforgePoints <= 0)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_REFORGE_POINTS_NOT_ENOUGH");
                return;
            }

            SendReforgeRequest();
        }

        public void OnClickReforgeX10()
        {
            if (_possibleReforges < 1)
            {
                ShowAlertAboutNotEnoughCurrency();
                return;
            }

            if (_selectedItem == null)
            {
                return;
            }

            if (_selectedItem.ReforgePoints <= 0)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_REFORGE_POINTS_NOT_ENOUGH");
                return;
            }

            // Asks for up to 10 attempts; SendReforgeRequest lowers this to what the hero can
            // afford.
            SendReforgeRequest(REFORGE_X10_MAX_COUNT);
        }

        public void OnClickReforgeX50()
        {

            if (_possibleReforges < 1)
            {
                ShowAlertAboutNotEnoughCurrency();
                return;
            }

            if (_selectedItem == null)
            {
                return;
            }

            if (_selectedItem.ReforgePoints <= 0)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_REFORGE_POINTS_NOT_ENOUGH");
                return;
            }

            // Asks for up to 50 attempts; the button is enabled only with a Basic subscription.
            SendReforgeRequest(REFORGE_X50_MAX_COUNT);
        }

        public void OnClickReforgeX50Disabled()
        {
            AlertManager.Instance.ShowAlert(_textSubscriptionRequired);
        }

        private void ShowAlertAboutNotEnoughCurrency()
        {
            ItemTemplate tmpTemplate = GameMaster.World.ItemTemplates.GetTemplate(GameMaster.World.Config.ItemReforgeCurrencyTplId);

            // Falls back to a fixed literal when the currency template is not found.
            string tmpName = tmpTemplate != null ? tmpTemplate.Data.Name.ToUpper() : "REFORGE CURRENCY";

            // With the resources popup turned off, a plain alert names the currency. With it on,
            // premium mode checks reforge currency before gems, and gold mode checks gold before
            // reforge currency. If neither flag for the mode is set, nothing is shown.
            if (_isForPremium)
            {
                if (!GameMaster.Flags.NotEnoughResourcesPopupEnabled)
                {
                    AlertManager.Instance.ShowAlert("I_ALERT_REFORGE_NOT_ENOUGH_CURRENCY_PREMIUM", tmpName);
                }
                else if (_notEnoughReforgeCurrency)
                {
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughResourcesPopup, GameMaster.World.Config.ItemReforgeCurrencyTplId);
                }
                else if (_notEnoughPremium)
                {
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughGems);
                }
            }
            else
            {
                if (!GameMaster.Flags.NotEnoughResourcesPopupEnabled)
                {
                    AlertManager.Instance.ShowAlert("I_ALERT_REFORGE_NOT_ENOUGH_CURRENCY_GOLD", tmpName);
                }
                else if (_notEnoughGold)
                {
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughResourcesPopup, GameMaster.World.Config.GoldTplId);
                }
                else if (_notEnoughReforgeCurrency)
                {
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughResourcesPopup, GameMaster.World.Config.ItemReforgeCurrencyTplId);
                }
            }
        }

        private void SendReforgeRequest(int maxReforgresCount = 1)
        {
            if (_selectedItem == null)
            {
                Log.Message(MessageType.Warning, "Selected reforge item is null");
                return;
            }

            if (_possibleReforges <= 0)
            {
                Log.Message(MessageType.Warning, "Trying to make reforge but _possibleReforges is <= 0");
                return;
            }

            // Overwrites the field with the number actually sent, and SpendCurrencies then charges
            // for that number. Example: 37 affordable gives 10 on ×10 and 1 on a single reforge.
            // Setup in the response callback counts again.
            _possibleReforges = Mathf.Clamp(_possibleReforges, 1, maxReforgresCount);

            GearItem tmpReforgeCurrency = GameMaster.World.Items.FindItemByTemplateId(GameMaster.World.Config.ItemReforgeCurrencyTplId);
            if (tmpReforgeCurrency == null)
            {
                Log.Message(MessageType.Warning, "Reforge currency is null but possible reforges are > 0");
                ShowAlertAboutNotEnoughCurrency();
                return;
            }

            Audio.PlaySound("reforge_click");
            _rays.Play();

            // The menu and reforge buttons stay disabled until Yes, No or
            // OnReforgeAnimationFinished turns them back on.
            SetMenuButtonsActive(false);

            // Currencies are deducted locally before the request is sent.
            SpendCurrencies(tmpReforgeCurrency);

            _buttonReforge.IsEnabled = false;
            _buttonReforgeX10.IsEnabled = false;

            if (_buttonReforgeX50 != null)
            {
                _buttonReforgeX50.IsEnabled = false;
            }

            // Cancels pending delayed jobs from this panel, such as the scroll and grid
            // repositioning, before the request goes out.
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);

            // Until the accept tab is hidden or reset, leaving the screen asks for confirmation
            // with this text.
            SetConfirmationPopupOnSceneExit();

            GameMaster.Network.SendRequest(new CraftingItemReforgeRequest(_selectedItem.ID, _isForPremium, _possibleReforges), (request) =>
            {
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);
                // Unity's overloaded == makes a destroyed panel compare equal to null, so the
                // callback stops if the panel is gone.
                if (this == null || this.Destroyed())
                {
                    return;
                }

                Setup();
            }, false);
        }

        private void SpendCurrencies(GearItem reforgeCurrency)
        {
            int tmpReforgeCost = GameMaster.World.Config.ReforgePointCost;
            // The attempts' cost is taken off the currency: 10 attempts × 5 take 50.
            GameMaster.World.Items.ChangeItemAmount(reforgeCurrency, -_possibleReforges * tmpReforgeCost);

            if (_isForPremium)
            {
                int tmpCostPremium = GameMaster.World.Config.PriceReforgePremium;
                int tmpPremiumToSpend = _possibleReforges * tmpCostPremium;
                GameMaster.Hero.Stats.SpendPremium(tmpPremiumToSpend);
            }
            else
            {
                int tmpCostBasic = GameMaster.World.Config.PriceReforgeBasic;
                int tmpBasicToSpend = _possibleReforges * tmpCostBasic;
                GameMaster.Hero.Stats.SpendBasic(tmpBasicToSpend);
            }
        }

        // About Menu

        private void SetupMenuButtons()
        {
            // Hides every tab and returns every current button to the NotUsedButtons pool, so
            // buttons are reused and not created again on each rebuild.
            foreach (QLReforgeFollowableTab tab in _followableTabs.Each())
            {
                tab.SetActiveTransformToFollow(false);
                tab.gameObject.SetActive(false);
            }

            foreach (QLReforgeGearItemMenuButton button in HeroGearButtons.Each())
            {
                button.gameObject.Deactivate();
                NotUsedButtons.Add(button);
            }

            foreach (QLReforgeGearItemMenuButton button in HeroCollection1Buttons.Each())
            {
                button.gameObject.Deactivate();
                NotUsedButtons.Add(button);
            }

            foreach (QLReforgeGearItemMenuButton button in HeroCollection2Buttons.Each())
            {
                button.gameObject.Deactivate();
                NotUsedButtons.Add(button);
            }

            HeroGearButtons.Clear();
            HeroCollection1Buttons.Clear();
            HeroCollection2Buttons.Clear();

            // Needs at least three tabs in the list: index 0 is the equipped group, 1 is
            // Collection1 and 2 is Collection2. A tab is shown only when its group has items.
            _followableTabs[0].gameObject.SetActive(HeroGearItems.Count > 0);
            _followableTabs[0].SetActiveTransformToFollow(HeroGearItems.Count > 0);
            _followableTabs[0].SetText("T_REFORGE_TAB_EQUIPED");

            _followableTabs[1].gameObject.SetActive(HeroCollection1.Count > 0);
            _followableTabs[1].SetActiveTransformToFollow(HeroCollection1.Count > 0);
            _followableTabs[1].SetText("B_COLLECTION_I");

            _followableTabs[2].gameObject.SetActive(HeroCollection2.Count > 0);
            _followableTabs[2].SetActiveTransformToFollow(HeroCollection2.Count > 0);
            _followableTabs[2].SetText("B_COLLECTION_II");

            // The offsets keep each group's names in its own range: the 1st equipped item becomes
            // 0001, the 1st Collection1 item 1001 and the 1st Collection2 item 2001.
            SetupMenuButtons(HeroGearItems, HeroGearButtons, 1);
            SetupMenuButtons(HeroCollection1, HeroCollection1Buttons, 1000 + 1);
            SetupMenuButtons(HeroCollection2, HeroCollection2Buttons, 2000 + 1);

            // Waits one frame before repositioning the grid and moving the tabs to follow their
            // buttons.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                _gridForMenu.SortedReposition();

                for (int a = 0, c = _followableTabs.Count; a < c; a++)
                {
                    _followableTabs[a].RefreshPosition();
                }
            }, this));
        }

        private void SetupMenuButtons(List<GearItem> items, List<QLReforgeGearItemMenuButton> buttons, int offset)
        {
            // Because the button list was just cleared, GetButton takes buttons from the pool
            // first and creates new ones after that. The button for the selected item is marked as
            // selected.
            for (int a = 0, c = items.Count; a < c; a++)
            {
                QLReforgeGearItemMenuButton newButton = GetButton(a, buttons);
                newButton.gameObject.name = StringFormatter.AddLeadingZeros(a + offset, 4);
                newButton.Setup(items[a], OnItemSelected);
                newButton.gameObject.Activate();

                if (_selectedItem != null && _selectedItem.ID == items[a].ID)
                {
                    newButton.Select();
                }
            }
        }

        private void SetMenuButtonsActive(bool active = true)
        {
            SetMenuButtonsActive(HeroGearButtons, active);
            SetMenuButtonsActive(HeroCollection1Buttons, active);
            SetMenuButtonsActive(HeroCollection2Buttons, active);
        }

        private void DeselectAllMenuButtons()
        {
            DeselectButtons(HeroGearButtons);
            DeselectButtons(HeroCollection1Buttons);
            DeselectButtons(HeroCollection2Buttons);
        }

        /// <summary>
        /// Also refreshes each button's reforge-point display, so the counts update after a reforge
        /// or a save.
        /// </summary>
        private void SetMenuButtonsActive(List<QLReforgeGearItemMenuButton> buttons, bool active = true)
        {
            for (int a = 0, c = buttons.Count; a < c; a++)
            {
                buttons[a].SetActive(active);
                buttons[a].SetupReforgePoints();
            }
        }

        private void DeselectButtons(List<QLReforgeGearItemMenuButton> buttons)
        {
            for (int a = 0, c = buttons.Count; a < c; a++)
            {
                // Every button except the one for the selected item is deselected. This runs as
                // the cancel action of the confirmation popup, so the item the user tapped loses
                // its highlight.
                if (_selectedItem != null && _selectedItem.ID == buttons[a].CurrentItemId)
                {
                    continue;
                }

                buttons[a].Deselect();
            }
        }

        private void OnItemSelected(GearItem selectedItem)
        {
            // Tapping the item already selected does nothing.
            if (selectedItem.ID == _selectedItem.ID)
            {
                return;
            }

            // A result is still waiting for Yes or No. Switching items drops it, so a confirmation
            // popup runs ChangeItem on confirm and DeselectAllMenuButtons on cancel.
            if (_result != null)
            {
                GearItem tmpItem = selectedItem;
                System.Action tmpConfirmAction = () =>
                {
                    ChangeItem(tmpItem);
                };

                System.Action tmpCancelAction = DeselectAllMenuButtons;

                PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup, new Dictionary<string, object>()
                {
                    {"confirmAction", tmpConfirmAction },
                    {"cancelAction", tmpCancelAction },
                    {"textToShow", Lexicon.GetByTextTag("I_CONFIRM_REFORGE_CANCELATION") }
                });

                return;
            }

            ChangeItem(selectedItem);
        }

        private void ChangeItem(GearItem item)
        {
            // Both animation flags are cleared so that SetupSelectedItem does not return early for
            // the new item.
            _isAnimatingReforge = false;
            _isAnimatingSave = false;

            _result = null;
            _selectedItem = item;
            _selectedItemId = item.ID;
            _selectedItemBehaviour.ClearOldResult();
            SetupSelectedItem();
            DeselectAllMenuButtons();
            SetupButtons();
            SetupDivideInformation();
        }

        /// <summary>
        /// Returns the existing button at the index, else the first pooled button (moved into the
        /// list), else a new prefab instance added to the menu grid with its local scale, rotation
        /// and position reset.
        /// </summary>
        private QLReforgeGearItemMenuButton GetButton(int index, List<QLReforgeGearItemMenuButton> _gearButtonsList)
        {

            if (index < _gearButtonsList.Count && _gearButtonsList[index] != null)
            {
                return _gearButtonsList[index];
            }
            else if (NotUsedButtons.Count > 0)
            {
                QLReforgeGearItemMenuButton tmpButton = NotUsedButtons[0];
                _gearButtonsList.Add(tmpButton);
                NotUsedButtons.RemoveAt(0);
                return tmpButton;
            }

            QLReforgeGearItemMenuButton tmpInstButton = Instantiate(_buttonPrefab);
            if (tmpInstButton == null)
            {
                Log.Message(MessageType.Warning, "Instantioned button is null");
                return null;
            }
            _gearButtonsList.Add(tmpInstButton);
            _gridForMenu.AddChild(tmpInstButton.transform);

            tmpInstButton.transform.localScale = Vector3.one;
            tmpInstButton.transform.localEulerAngles = Vector3.zero;
            tmpInstButton.transform.localPosition = Vector3.zero;

            return tmpInstButton;
        }

        // Animation section

        private void SetConfirmationPopupOnSceneExit()
        {
            // Sets up a confirmation before a scene switch while a reforge is in progress;
            // AcceptTabHide and AcceptTabReset remove it.
            GameMaster.Switcher.SetConfirmPopupBeforeSceenSwitch(null, null, "I_CONFIRM_REFORGE_CANCELATION");
        }

        private void RemoveConfirmationPopupFromSceneSwitcher()
        {
            GameMaster.Switcher.RemoveConfirmationPopup();
        }

        protected override void OnDisable()
        {
            // Jobs are removed only if the component is still enabled and GameMaster still exists.
            if ((base.enabled) && GameMaster.IsInstanceCreated())
            {
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            }
            base.OnDisable();
        }

        // Accpet Tab Animator
        public void AcceptTabShow()
        {
            // Shows the tab by setting the animator bool, which OnBackAction also reads.
            _acceptTabAnimator.SetBool(ACCEPT_TAB_ANIMATOR_BOOL_IS_VISIBLE, true);
            Audio.PlaySound("reforge_click_2");
        }
        public void AcceptTabHide()
        {
            RemoveConfirmationPopupFromSceneSwitcher();
            _acceptTabAnimator.SetBool(ACCEPT_TAB_ANIMATOR_BOOL_IS_VISIBLE, false);
        }
        public void AcceptTabReset()
        {
            RemoveConfirmationPopupFromSceneSwitcher();
            _acceptTabAnimator.SetTrigger(ACCEPT_TAB_RESET);
        }

        /// <summary>
        /// Shows an alert with this tag when the user clicks outside the panel.
        /// </summary>
        public void OnClickOutsidePanel()
        {
            AlertManager.Instance.ShowAlert("I_REFORGE_ALERT_ACCEPT_PANEL");
        }

        public void OnClickYesButton()
        {
            if (_result == null || _selectedItem == null)
            {
                Log.Message(MessageType.Warning, "Cant save result because it is null or reforged item is null");
                AcceptTabHide();
                return;
            }

            // Blocks RefreshInventory until the save animation finishes.
            _isAnimatingSave = true;

            // The result is applied to the local item first and the accept request is sent last,
            // after the buttons are re-enabled.
            _selectedItem.SaveReforgeResult(_result);
            _result = null;

            _selectedItemBehaviour.AnimateSave();

            AcceptTabHide();

            SetupYesNoButtons();
            _buttonReforge.IsEnabled = true;
            _buttonReforgeX10.IsEnabled = true;
            if (_buttonReforgeX50 != null)
            {
                // As in SetupButtons, ×50 is enabled only with an active Basic subscription.
                _buttonReforgeX50.IsEnabled = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
            }
            SetMenuButtonsActive();

            GameMaster.Network.SendRequest(new CraftingItemReforgeAcceptRequest(_selectedItem.ID));
            Audio.PlaySound("reforge_result_positive");
        }

        public void OnClickNoButton()
        {
            _result = null;
            _selectedItemBehaviour.ClearOldResult();

            // Drops the result locally and rebuilds the whole panel; no request is sent here.
            Setup();

            AcceptTabHide();
            SetupYesNoButtons();
            _buttonReforge.IsEnabled = true;
            _buttonReforgeX10.IsEnabled = true;
            if (_buttonReforgeX50 != null)
            {
                _buttonReforgeX50.IsEnabled = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
            }

            Audio.PlaySound("reforge_result_negative");
        }

        public void SetupYesNoButtons()
        {
            // Yes and No are clickable only while a result is waiting.
            _buttonNO.IsEnabled = _result != null;
            _buttonYES.IsEnabled = _result != null;
        }

        protected override bool OnBackAction()
        {
            // While the accept tab is visible, the back action is not passed to the base, so the
            // user must choose Yes or No.
            if (_acceptTabAnimator.GetBool(ACCEPT_TAB_ANIMATOR_BOOL_IS_VISIBLE))
            {
                return false;
            }
            return base.OnBackAction();
        }
    }
}
