/*
 * Shows a popup with another hero's profile: name, level, power, guild banner, league rank,
 * equipped gear, stats, collection pages, an optional arena fight panel and a compare overlay.
 * Show takes a Config and asks for the hero profile. SetupHero(profile) fills the widgets, then
 * the parameterless SetupHero dresses the shared main hero body. While the two flags _lookUpdated
 * and _itemsUpdated are not both true, a loading object is shown and input is blocked;
 * CheckLoading runs every frame and lifts both once loading is done. Tab changes from buttons and
 * from swipes both go through OnClickMenuButton, which also decides whether compare is allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLHeroProfilePopupBehaviour : GenericPopupBehaviour
    {
        /// <summary>
        /// Passed to Show. HeroID picks the profile, ShowFightsWithTimer turns on the swords panel
        /// and renewal timer, and a non-null FightButtonAction shows the fight button and runs when
        /// it is clicked.
        /// </summary>
        public class Config
        {
            public long HeroID;
            public bool ShowFightsWithTimer;
            public Action FightButtonAction;
        }

        /// <summary>
        /// Puts the formatted time left in parentheses.
        /// </summary>
        private const string ARENA_FIGHT_TIMER_FORMAT = "({0})";

        [SerializeField]
        private TextMeshProUGUI _labelTitleHeroPower;
        [SerializeField]
        private TextMeshProUGUI _labelTitleCollection1;
        [SerializeField]
        private TextMeshProUGUI _labelTitleCollection2;
        [SerializeField]
        private TextMeshProUGUI _labelEquipped;
        [SerializeField]
        private TextMeshProUGUI _labelCollection1;
        [SerializeField]
        private TextMeshProUGUI _labelCollection2;
        [SerializeField]
        private TextMeshProUGUI _heroName;
        [SerializeField]
        private TextMeshProUGUI _heroLevel;
        [SerializeField]
        private TextMeshProUGUI _heroFameLevel;
        [SerializeField]
        private TextMeshProUGUI _heroVipLevel;
        [SerializeField]
        private TextMeshProUGUI _heroPowerLabel;
        [SerializeField]
        private TextMeshProUGUI _heroLeagueType;
        [SerializeField]
        private TextMeshProUGUI _leagueRank;
        [SerializeField]
        private TextMeshProUGUI _heroPowerValue;
        [SerializeField]
        private TMPContentWidthFitter _guildName;
        /// <summary>
        /// Each slot holds its own EquipSlot, and UpdateInventory fills it with the item equipped
        /// in that slot.
        /// </summary>
        [SerializeField]
        private QLHeroProfileItemBehaviour[] _gearSlots;
        [SerializeField]
        private Transform _gearSlotsContainer;
        [SerializeField]
        private Transform[] _leftSizeObjects;
        [SerializeField]
        private Transform[] _rightSizeObjects;
        /// <summary>
        /// Indexed by tab: 0 hero, 1 and 2 collections, 3 multipliers, matching the snap pages used
        /// by the OnClick methods.
        /// </summary>
        [SerializeField]
        private List<Button> _menuButtons;
        [SerializeField]
        private ScrollRectSnap _horizontalSnap;
        [SerializeField]
        private QLHeroProfileStatsPanel _statsObject;
        [SerializeField]
        private QLHeroProfileCollectionPanelBehaviour[] _collections;
        [SerializeField]
        private GameObject _loading;
        [SerializeField]
        private GameObject[] _forceActive;
        /// <summary>
        /// Indexed by tab, like _menuButtons; a missing or null entry stops OnClickMenuButton from
        /// recording the tab change.
        /// </summary>
        [SerializeField]
        private List<QLBlinkAndBump> _blinkAndBumpObjects;
        [SerializeField]
        private Transform _bannerParent;

        [Header("Timer for swords")]
        [SerializeField]
        private GameObject _wholeSwordsPanel;
        /// <summary>
        /// The first N are active, where N is the player's possible league battles.
        /// </summary>
        [SerializeField]
        private GameObject[] _swordsActive;
        [SerializeField]
        private GameObject _fightButton;
        [SerializeField]
        private TextMeshProUGUI _arenaFightsTimer;

        [Header("Compare Functionality")]
        [SerializeField]
        private SwitchBehaviour _compareSwitchButton;
        [SerializeField]
        private SwitchBehaviour _compareButtonBlock;
        [SerializeField]
        private RectTransform _comparePopupParent;
        [SerializeField]
        private QLHeroComparePopupBehaviour _comparePopupPrefab;
        [SerializeField]
        private CanvasGroup _wholeCompareButtonWrapper;

        [SerializeField]
        private GameObject _bodyAvatarGameObject;

        [SerializeField]
        private QLButtonLoader _chatButton;
        [SerializeField]
        private QLButtonLoader _buttonSendGift;

        [Header("BattleEvent Multipliers")]
        [SerializeField]
        private HeroProfileEventModifiersPanel _eventMultipliersProfilePanel;
        /// <summary>
        /// Each non-null entry is active only while the event multipliers flag is on.
        /// </summary>
        [SerializeField]
        private GameObject[] _toDisableEnableWhenFlagIsActive;

        private Guilds _guilds;
        private QLGuildBannerAvatarBehaviour _bannerSmall;
        private QLHeroComparePopupBehaviour _comparePopup;

        /// <summary>
        /// Taken from the profile in Setup; 0 means no guild, and SetBanner and OnClickShowGuild
        /// then do nothing.
        /// </summary>
        private int _guildID;
        /// <summary>
        /// Loading counts as finished only when this and _itemsUpdated are both true; every path
        /// that completes loading sets them together.
        /// </summary>
        private bool _lookUpdated;
        private bool _itemsUpdated;
        /// <summary>
        /// -1 means no tab has been applied yet, so the next OnClickMenuButton call always sees a
        /// change; compare is allowed only while this is 0.
        /// </summary>
        private int _previousTabIndex = -1;
        private bool _isCompareEnabled;
        private Config _config;

        /// <summary>
        /// Creates the compare popup under _comparePopupParent on first use and reuses it
        /// afterwards. Local position and scale are reset after instantiating with world position
        /// kept, so it sits at the parent's origin. Returns null if the instantiation fails.
        /// </summary>
        private QLHeroComparePopupBehaviour ComparePopup
        {
            get
            {
                if (_comparePopup != null)
                {
                    return _comparePopup;
                }
                _comparePopup = Instantiate(_comparePopupPrefab, _comparePopupParent, true);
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
        /// Gives 0 when no config is set; SetupHero(profile) treats 0 as nothing to load.
        /// </summary>
        private long HeroID { get { return _config == null ? 0 : _config.HeroID; } }

        public override Rect BackButtonRect()
        {
            return new Rect(-107.0f, 10000.0f, -215.0f, -155.0f);
        }

        /// <summary>
        /// Hides the body avatar before closing, because the popup shares the main hero body.
        /// </summary>
        public void Close()
        {
            _bodyAvatarGameObject.SetActive(false);
            CloseSelf();
        }

        /// <summary>
        /// Turns on every _forceActive object and clears the league rank text; Disable turns the
        /// same objects off.
        /// </summary>
        public override void Enable()
        {
            base.Enable();
            for (int i = 0; i < _forceActive.Length; i++)
            {
                _forceActive[i].SetActive(true);
            }
            ResetText();
        }

        public override void Disable()
        {
            base.Disable();
            for (int i = 0; i < _forceActive.Length; i++)
            {
                _forceActive[i].SetActive(false);
            }
        }

        /// <summary>
        /// The drag-end event of the snap goes to OnClickMenuButton, so swiping between pages
        /// changes the same tab state as a click. _guilds is only resolved if it is registered.
        /// </summary>
        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.LocalizationChanged,
                GameEventType.EquippedItemSelected);
            base.Awake();
            _horizontalSnap.OnDragEndIndexEvent += OnClickMenuButton;
            Di.TryResolve(ref _guilds);
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            var type = gameEvent.Type;
            switch (type)
            {
                case GameEventType.EquippedItemSelected:
                    // The event parameter for this type holds the selected EquipSlot.
                    EquippedSlotSelected((GearItem.EquipSlot)gameEvent.Parameter);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Clears state for one hero but leaves _config alone; Show sets the config before calling
        /// this, and OnDisable clears it separately.
        /// </summary>
        private void Reset()
        {
            _guildID = 0;
            _lookUpdated = false;
            _itemsUpdated = false;
            _previousTabIndex = -1;
            _isCompareEnabled = false;
        }

        /// <summary>
        /// A parameter that is not a Config closes the popup one frame later, but base.Show still
        /// runs. Otherwise both flags are false after Reset, so CheckLoading shows the loading
        /// object before the profile request goes out.
        /// </summary>
        public override TweenBase Show(object parameter)
        {
            _config = parameter as Config;

            Reset();

            if (_config == null)
            {
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
            }
            else
            {
                CheckLoading();
                GameMaster.World.HeroProfiles.Get(HeroID, SetupHero, false);
            }

            return base.Show(parameter);
        }

        /// <summary>
        /// Hands the current HeroID to each collection panel.
        /// </summary>
        private void SetHeroID()
        {
            for (int i = 0; i < _collections.Length; i++)
            {
                _collections[i].HeroID = HeroID;
            }
        }

        protected override void OnEnable()
        {
            // Applies the multipliers flag to its objects before the base enable logic runs.
            SetupMultipliersPanel();
            base.OnEnable();
            _bodyAvatarGameObject.SetActive(true);
            _loading.SetActive(true);
            // Input stays blocked until CheckLoading sees both look and items updated, finds
            // the popup destroyed, or the popup is disabled while loading.
            InputBlocker.StartBlocking(BlockGroup.Loading);
            // -1 never matches a real time left, so the next positive timer value always redraws
            // the label.
            _arenaFightsSecondsLeft = -1;
            // Starts on the hero tab, which also works out whether compare may be used.
            OnClickMenuButton(0);
            _isCompareEnabled = false;
            if (_comparePopup != null)
            {
                _comparePopup.Hide(true);
            }
            SetupCompareOptions();

            // Snaps to page 0 one frame later and skips this if the popup has been destroyed by
            // then.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }
                _horizontalSnap.Snap(0, true);
            }, this));
        }

        /// <summary>
        /// Does nothing when no multipliers panel is assigned.
        /// </summary>
        private void SetupMultipliersPanel()
        {
            if (_eventMultipliersProfilePanel == null)
            {
                return;
            }

            for (int i = 0, count = _toDisableEnableWhenFlagIsActive.Length; i < count; i++)
            {
                if (_toDisableEnableWhenFlagIsActive[i] == null)
                {
                    continue;
                }
                _toDisableEnableWhenFlagIsActive[i].ChangeActive(GameMaster.Flags.AreEventMultipliersOnHeroProfileEnabled);
            }
        }

        protected override void OnDisable()
        {
            // A popup closed while still loading ends the block its OnEnable started.
            if (!_lookUpdated || !_itemsUpdated)
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
            }
            // Clearing _config makes HeroID 0 until the next Show, and the shared body gets its
            // default look back.
            Reset();
            _config = null;
            ResetHeroLook();
            base.OnDisable();
        }

        /// <summary>
        /// Callback for the profile request; it may arrive after the popup has been destroyed, and
        /// then nothing happens.
        /// </summary>
        private void SetupHero(HeroProfile profile)
        {
            if (this == null || this.Destroyed())
            {
                return;
            }

            SetHeroID();

            // Reset again so that a repeated callback waits for the body once more.
            _lookUpdated = false;
            _itemsUpdated = false;


            // With no hero to show, loading is marked done at once so the spinner and the input
            // block end.
            if (HeroID == 0)
            {
                _lookUpdated = true;
                _itemsUpdated = true;
                CheckLoading();
                return;
            }

            UpdateInventory();
            var league = GameMaster.World.Leagues.GetHeroLeague(HeroID);
            // When the league is not cached, the ranking data for the profile's league is
            // requested, and on success SetupLeagueContent rewrites the rank. Until then Setup
            // shows whatever the cache holds, which is empty when there is no league.
            if (league == null && profile != null && !GameMaster.World.PvpMaintenance.IsMaintenanceNow)
            {
                GameMaster.Network.SendRequest(new PvpGetLeagueRankingDataRequest(profile.LeagueNumber, profile.LeagueIndex), (request) =>
                {
                    if (this == null || this.gameObject == null || this.gameObject.Destroyed() || !request.IsSucces())
                    {
                        return;
                    }
                    SetupLeagueContent();
                }, false, true);
            }

            Setup(profile);

            if (GameMaster.Flags.AreEventMultipliersOnHeroProfileEnabled)
            {
                _eventMultipliersProfilePanel.Setup(profile);
            }
        }
            

        /// <summary>
        /// Polling CheckLoading here hides the spinner and ends the block once both flags are set.
        /// </summary>
        protected void Update()
        {
            UpdateArenaFightTimer();
            CheckLoading();
        }

        /// <summary>
        /// The guild name is hidden first so a previous hero's guild never shows. The banner is
        /// created once and reused, and it stays hidden until GetGuild answers; if no guild comes
        /// back, it logs a warning and both stay hidden.
        /// </summary>
        private void SetBanner()
        {
            if (_bannerParent == null)
            {
                return;
            }
            _guildName.gameObject.Deactivate();
            if (_guildID == 0)
            {
                return;
            }

            if (_bannerSmall == null)
            {
                _bannerSmall = ResourceLoader.CreateBannerAvatar(_bannerParent);
            }
            _bannerSmall.gameObject.Deactivate();

            _guilds.GetGuild(_guildID, (guild) =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }
                if (guild == null)
                {
                    Log.Message(MessageType.Warning, "Can't create guild banner: " + _guildID);
                    return;
                }
                _guildName.SetText(guild.Name.ToUpperInvariant());
                _bannerSmall.Setup(guild);
                _bannerSmall.gameObject.Activate();
                _guildName.gameObject.Activate();
            });
        }

        /// <summary>
        /// The last number of seconds drawn on the timer label.
        /// </summary>
        private int _arenaFightsSecondsLeft;

        /// <summary>
        /// Runs only when the config asks for it. The label is hidden at 0 or less, and the text is
        /// only rebuilt when the second count changes. For example, 125 seconds becomes "(" +
        /// TimeWithSymbols(125) + ")".
        /// </summary>
        private void UpdateArenaFightTimer()
        {
            if (_config == null || !_config.ShowFightsWithTimer) { return; }
            int secondsLeft = Timer.GetSecondsLeft(TimerType.ArenaFightRenew);
            if (secondsLeft <= 0)
            {
                _arenaFightsTimer.gameObject.Deactivate();
                return;
            }
            if (secondsLeft != _arenaFightsSecondsLeft)
            {
                _arenaFightsSecondsLeft = secondsLeft;
                _arenaFightsTimer.gameObject.Activate();
                _arenaFightsTimer.text = string.Format(ARENA_FIGHT_TIMER_FORMAT, StringFormatter.TimeWithSymbols(_arenaFightsSecondsLeft));
            }
        }

        /// <summary>
        /// If the popup or its loading object is gone, the input block ends anyway so input cannot
        /// stay locked. Otherwise the loading object shows while either flag is false, and the
        /// block ends once both are true.
        /// </summary>
        private void CheckLoading()
        {
            if (this == null || this.Destroyed() || _loading == null)
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
                return;
            }

            bool show = !_lookUpdated || !_itemsUpdated;
            _loading.SetActive(show);
            if (!show)
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
            }
        }

        protected override void OnScreenClosedWithBackButton()
        {
        }

        private void ResetText()
        {
            _leagueRank.text = string.Empty;
        }

        /// <summary>
        /// Gives the shared main hero body its default look back after this popup has dressed it.
        /// </summary>
        private void ResetHeroLook()
        {
            HeroBodiesManager.MainHeroBody.ResetLook();
        }

        /// <summary>
        /// Dresses the shared main hero body in this profile; both loading flags are set once
        /// the body callback runs, or at once when no cached profile exists.
        /// </summary>
        private void SetupHero()
        {
            var profile = GameMaster.World.HeroProfiles.GetProfile(HeroID);
            if (profile == null)
            {
                _lookUpdated = true;
                _itemsUpdated = true;
                CheckLoading();
                return;
            }
            // The body may finish after the popup is destroyed, so the callback checks first.
            HeroBodiesManager.MainHeroBody.SetBodyProfile(profile, () =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }
                _lookUpdated = true;
                _itemsUpdated = true;
                CheckLoading();
            });
        }

        /// <summary>
        /// A null profile leaves an empty name and VIP line, "0" power, level 0, "0" rank and fame
        /// 0. The rank is shown as GlobalRankPosition + 1, so position 0 shows as 1. _guildID must
        /// be set before SetBanner reads it further down.
        /// </summary>
        private void Setup(HeroProfile profile)
        {
            _guildID = profile != null ? profile.GuildID : 0;
            _heroName.text = profile != null ? profile.Name : string.Empty;
            _heroPowerValue.text = profile != null ? StringFormatter.StatNumber(profile.HeroPower, false) : "0";
            _heroVipLevel.text = profile != null ? string.Format("{0} {1}", Lexicon.Get(LexiconTags.T_VIP), profile.Data.VipStatus) : string.Empty;
            _heroLevel.text = string.Format("{0} {1}", Lexicon.Get(LexiconTags.B_LEVEL), profile != null ? profile.Level : 0);
            _heroLeagueType.text = profile != null ? Lexicon.GetByTextTag("T_HERO_POWER_RANK_AND_VALUE", profile.GlobalRankPosition + 1) : "0";
            string fameIconString = QLTextIconGetter.GetIconString(QLTextIconType.Fame, Color.white);
            _heroFameLevel.text = fameIconString + " " + Lexicon.GetByTextTag("GUILD_MEMBER_STAT_NAME_famelevel") + " " + (profile != null ? profile.FameLevel : 0);

            _statsObject.SetContent(HeroID);
            SetupHero();
            SetupArenaFightsCount();
            SetupArenaFightButton();
            SetupSendGiftButton(profile != null ? profile.GuildID : 0);
            SetupLeagueContent();
            SetBanner();
            SetupButtons();
        }

        private void SetupButtons()
        {
            // Chat is offered only for a real hero other than the player.
            _chatButton.gameObject.ChangeActive(HeroID > 0 && HeroID != GameMaster.Hero.ID);
            _chatButton.UpdateCustomSpriteIconSize(30f, 30f, true);
        }

        /// <summary>
        /// Shows no text when the hero has no cached league and rank 0 when there is no position
        /// yet. It runs again after the league request succeeds.
        /// </summary>
        private void SetupLeagueContent()
        {
            var league = GameMaster.World.Leagues.GetHeroLeague(HeroID);
            var positioning = GameMaster.World.Leagues.GetPositionForHero(HeroID);

            if (league == null)
            {
                _leagueRank.text = string.Empty;
            }
            else
            {
                string name = PvpLeagues.GetLeagueName(league.Number).ToUpperInvariant();
                int rank = positioning != null ? positioning.Position : 0;
                _leagueRank.text = Lexicon.GetByTextTag("T_LEAGUE_RANK_NAME_AND_VALUE", name, rank);
            }
        }

        private void OnClickMenuButton(int index)
        {
            for (int i = 0; i < _menuButtons.Count; i++)
            {
                // Only the current tab's button is made non-interactable.
                _menuButtons[i].interactable = index != i;
            }

            // The blink, the tab record and the compare reset happen only when the index changes
            // and a blink object exists for it. For example, index 3 with three blink objects
            // updates the buttons but leaves _previousTabIndex alone.
            if (_previousTabIndex != index && index < _blinkAndBumpObjects.Count && _blinkAndBumpObjects[index] != null)
            {
                _blinkAndBumpObjects[index].StartBlinkAndBump();
                _previousTabIndex = index;

                if (index != 0)
                {
                    _isCompareEnabled = false;
                    // Leaving the hero tab turns compare off; the ComparePopup getter creates the
                    // popup if it does not exist yet.
                    ComparePopup.Hide(false);
                }
                // Runs after _previousTabIndex changes, so the compare block matches the new tab.
                SetupCompareSwitches();
            }
        }

        protected override void UpdateLocalization()
        {
            _labelEquipped.text = Lexicon.Get(LexiconTags.T_EQUIPPED);
            _labelCollection1.text = Lexicon.Get(LexiconTags.B_COLLECTION_I);
            _labelCollection2.text = Lexicon.Get(LexiconTags.B_COLLECTION_II);
            _heroPowerLabel.text = Lexicon.Get(LexiconTags.T_HERO_POWER);
            _labelTitleHeroPower.text = Lexicon.Get(LexiconTags.T_HERO_PROFILE);
            _labelTitleCollection1.text = Lexicon.Get(LexiconTags.T_COLLECTION);
            _labelTitleCollection2.text = Lexicon.Get(LexiconTags.T_COLLECTION);
            // The level line has a localized prefix, so it is rebuilt from the cached profile; the
            // other profile texts are not refreshed here.
            var profile = GameMaster.World.HeroProfiles.GetProfile(HeroID);
            _heroLevel.text = string.Format("{0} {1}", Lexicon.Get(LexiconTags.B_LEVEL), profile != null ? profile.Level : 0);
        }

        private Dictionary<GearItem.EquipSlot, GearItem> GetEquippedItems()
        {
            return GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(HeroID);
        }
              
        public void UpdateInventory()
        {
            var items = GetEquippedItems();
            for (int i = 0; i < _gearSlots.Length; i++)
            {
                var slot = _gearSlots[i].EquipSlot;
                GearItem item;
                // A slot with no entry gets a null item from TryGetValue, which empties that slot
                // widget.
                items.TryGetValue(slot, out item);
                _gearSlots[i].SetItem(HeroID, item);
            }
        }

        private List<long> GetEquipedItemsIDs()
        {
            var equipped = new List<GearItem>(GetEquippedItems().Values);
            List<long> ids = new List<long>();

            // Sorted by slot order so the detail popup pages through the items in a fixed slot
            // order.
            equipped.Sort((GearItem x, GearItem y) => { return x.GetSortValueByEquippedSlot().CompareTo(y.GetSortValueByEquippedSlot()); });

            for (int i = 0; i < equipped.Count; i++)
            {
                ids.Add(equipped[i].ID);
            }

            return ids;
        }

        /// <summary>
        /// Does nothing when the slot is empty. Otherwise it opens the comparison popup with all
        /// equipped item IDs so the player can page through them.
        /// </summary>
        public void EquippedSlotSelected(GearItem.EquipSlot equipSlot)
        {
            var item = GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(HeroID, equipSlot);
            if (item == null)
            {
                return;
            }

            PopupManager.Instance.ShowPopup(
                PopupType.ItemComaprison,
                new QLItemDetailsBehaviour.Parameters
                {
                    Item = item,
                    ShowRunes = true,
                    ItemsList = GetEquipedItemsIDs(),
                    ShowPagination = true,
                    HeroProfileID = HeroID
                }
            );
        }


        public void OnTapHead()
        {
            if (HeroBodiesManager.MainHeroBody == null || HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour == null)
            {
                return;
            }

            // Switches the helm on or off on the current body; this does nothing when there is no
            // body.
            HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour.ShowHelm = !HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour.ShowHelm;
        }

        public void OnClickHero()
        {
            // Snaps to the page, then applies the same tab state that a swipe would.
            _horizontalSnap.Snap(0, false);
            OnClickMenuButton(0);
        }

        public void OnClickCollectionOne()
        {
            _horizontalSnap.Snap(1, false);
            OnClickMenuButton(1);
        }

        public void OnClickCollectionTwo()
        {
            _horizontalSnap.Snap(2, false);
            OnClickMenuButton(2);
        }

        public void OnClickHeroMultipliers()
        {
            _horizontalSnap.Snap(3, false);
            OnClickMenuButton(3);
        }

        public void OnClickShowGuild()
        {
            if (_guildID == 0)
            {
                Log.Message(MessageType.Warning, "Can't show guild with id 0");
                return;
            }

            // Needs a guild ID and a guild that can be looked up. The preview then opens in the
            // request callback, using the guild object found before the request.
            var guild = _guilds.GetGuild(_guildID, true);
            if (guild == null)
            {
                Log.Message(MessageType.Warning, "Can't get guild with id: " + _guildID);
                return;
            }

            GameMaster.Network.SendRequest(new GuildGetGuildRequest(_guildID), (request) =>
            {
                PopupManager.Instance.ShowPopup(Questland.PopupType.GuildPreview, guild);
            }, false, true);
        }

        private void SetupArenaFightsCount()
        {
            if (_config == null || !_config.ShowFightsWithTimer)
            {
                _wholeSwordsPanel.gameObject.Deactivate();
                return;
            }

            _wholeSwordsPanel.gameObject.Activate();
            // For example, five swords and three possible battles light swords 0 to 2; any count
            // above the array length lights them all.
            int activeObjectsCount = GameMaster.Hero.Stats.PvpPossibleLeagueBattles;
            for (int i = 0, count = _swordsActive.Length; i < count; i++)
            {
                _swordsActive[i].ChangeActive(i < activeObjectsCount);
            }
        }

        private void SetupArenaFightButton()
        {
            if (_config == null || _config.FightButtonAction == null)
            {
                _fightButton.gameObject.Deactivate();
                return;
            }

            _fightButton.gameObject.Activate();
            // The loader component is optional; without it the button is shown with its current
            // content.
            var loader = _fightButton.GetComponent(typeof(QLButtonLoader)) as QLButtonLoader;
            if (loader == null)
            {
                return;
            }

            loader.SetContentType(QLButtonContentType.TitleIconPrice);
            // Shows the fight label with a price of 1 and a sword icon.
            loader.UpdateContent(Lexicon.Get(LexiconTags.B_FIGHT), 1, QLTextIconType.Sword);
        }

        public void OnClickArenaFightButton()
        {
            if (_config != null && _config.FightButtonAction != null)
            {
                _config.FightButtonAction();
            }
        }

        private void SetupSendGiftButton(int profileGuildID)
        {
            // Shown only for another player in the player's own guild; a guild ID of 0 never
            // counts.
            _buttonSendGift.gameObject.ChangeActive(HeroID > 0 && HeroID != GameMaster.Hero.ID && profileGuildID > 0 && profileGuildID == GameMaster.World.Hero.Stats.GuildID);
            if (_buttonSendGift.gameObject.activeSelf)
            {
                _buttonSendGift.UpdateCustomSpriteIconSize(30f, 30f, true);
            }
        }

        public void OnClickSendGiftButton()
        {
            if (!GameMaster.World.Items.IsAnyGiftAvailable)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_YOU_DONT_HAVE_ANY_GIFT_TO_SEND");
                return;
            }

            // The hero ID is passed as an int, as the gift config expects.
            PopupManager.Instance.ShowPopup(
                PopupType.ChooseGiftPopup,
                new ChooseGiftPopupBehaviour.Config { memberHeroID = (int)HeroID }
            );
        }

        private void SetupCompareOptions()
        {
            _wholeCompareButtonWrapper.Enable();
            SetupCompareSwitches();
        }

        private void SetupCompareSwitches()
        {
            _compareSwitchButton.Value = _isCompareEnabled;
            // The block is on away from the hero tab and when the player is viewing their own
            // profile.
            _compareButtonBlock.Value = _previousTabIndex != 0 || HeroID == GameMaster.Hero.ID;
        }

        /// <summary>
        /// Toggles compare and then brings the popup in line; the popup update may finish later.
        /// </summary>
        public void OnClickCompareSwitch()
        {
            _isCompareEnabled = !_isCompareEnabled;
            SetupCompareSwitches();
            SetupComparePopup();
        }

        private void SetupComparePopup()
        {
            // _isCompareEnabled is read when the profile arrives, so a later toggle decides the
            // outcome. A missing profile hides the popup. Otherwise the player's own profile is
            // compared with the viewed one.
            GameMaster.World.HeroProfiles.Get(HeroID, (HeroProfile profile) =>
            {
                if (this == null || this.Destroyed() || this.gameObject == null)
                {
                    return;
                }
                if (profile == null)
                {
                    ComparePopup.Hide(true);
                    return;
                }
                if (_isCompareEnabled)
                {
                    ComparePopup.Setup(GameMaster.Hero.Profile, profile);
                    ComparePopup.Show(false);
                }
                else
                {
                    ComparePopup.Hide(false);
                }
            }, false);
        }

        public void PrivateChat()
        {
            // Resolves the chat service each time and opens a private chat with the hero ID cast
            // to int.
            var chat = Di.Resolve<Chat>();
            if (chat != null)
            {
                chat.StartPrivateChat((int)HeroID);
            }
        }
    }
}
