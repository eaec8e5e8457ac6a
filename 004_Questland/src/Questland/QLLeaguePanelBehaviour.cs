/*
 * Drives the league panel. It holds three tabs (ranking, rewards, all leagues) in a horizontal
 * snapping scroll, along with the hero's fight swords, cup, daily reward icons, timers and ticket
 * count. On enable it hides the ranking views and calls RequestData to make sure the hero's league
 * data is loaded. When that finishes, SetupAll fills every section. Tab changes come from button
 * clicks through SwitchTab or from a finished drag through OnDragEnd. Both write the static
 * CurrentTab and refresh the highlighted button and the labels. Update polls three timers every
 * frame, and hero stat events refresh the fight swords and ticket count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataEntity;
using Tornelia.Stone.Extensions;
using Newtonsoft.Json;
using P31RestKit;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLLeaguePanelBehaviour : GenericPanel
    {
        /// <summary>
        /// Battle history whose update timestamp is within this many seconds of now is shown
        /// without a new request.
        /// </summary>
        private const int SECONDS_TO_NEXT_UPDATE_OF_HISTORY_BATTLES = 10;

        /// <summary>
        /// Each value doubles as the child index in the snapping scroll and as the index into
        /// _buttons. OnDragEnd casts the snap index straight to Tab.
        /// </summary>
        public enum Tab
        {
            Ranking = 0,
            Rewards = 1,
            AllLeagues = 2,
        }

        [SerializeField] private TextMeshProUGUI _fightsLeft;
        [SerializeField] private TextMeshProUGUI _subTitleLabel;
        [SerializeField] private TextMeshProUGUI _leagueTitleName;
        [SerializeField] private TextMeshProUGUI _dailyRewardsName;
        /// <summary>
        /// Top offset of the scroll content for ranked heroes. _unrankedOffset is used instead when
        /// the hero is unranked (see SetupUnranked).
        /// </summary>
        [SerializeField] private float _leagueOffset = 178;
        /// <summary>
        /// -1 means no button has been highlighted yet, so the first SetupCurrentButton has nothing
        /// to deactivate.
        /// </summary>
        private int _previousTabIndex = -1;

        [SerializeField] private ScrollRectEx _horizontalView;
        [SerializeField] private ScrollRectSnap _centerOnChild;

        [SerializeField] private QLLeagueRankingBehaviour _rankingTabBehaviour;
        [SerializeField] private QLLeagueRewardsTabBehaviour _rewardsTabBehaviour;
        [SerializeField] private QLLeagueUnrankedRanking _unrankedTabBehaviour;
        [SerializeField] private QLUnrankedRewardTabBeaviour _unrankedRewardsTabBehaviour;

        [SerializeField] private List<QLLeagueBottomMenuButton> _buttons;
        [SerializeField] private List<GameObject> _cupIcons;

        /// <summary>
        /// The first N objects are shown, where N is the hero's possible league battles.
        /// </summary>
        [SerializeField] private GameObject[] _swordsActive;

        [SerializeField] private RectTransform[] _rewardParents;

        [SerializeField] private TextMeshProUGUI _arenaFightsTimer;
        private readonly List<QLItemIcon> _rewards = new List<QLItemIcon>();

        [SerializeField] private GameObject _unrankedHero;

        [SerializeField] private float _unrankedOffset;
        [SerializeField] private RectTransform _scrollContent;

        [SerializeField] private TextMeshProUGUI _tryoutsReload;

        [SerializeField] private TextMeshProUGUI _leagueReload;

        [SerializeField] private TextMeshProUGUI _arenaTickets;

        [Header("Details Switch Vars")]
        [SerializeField] private SwitchBehaviour _isDetailsButtonActive;
        [SerializeField] private SwitchBehaviour _areDetailsEnabled;

        const string ARENA_FIGHT_TIMER_FORMAT = "({0})";
        int _arenaFightsSecondsLeft = -1;

        int _arenaReloadSecondsLeft = -1;

        /// <summary>
        /// Static, so the selected tab survives closing and reopening the panel. SetupAll switches
        /// back to it.
        /// </summary>
        public static Tab CurrentTab;

        [Header("League Timers")]

        [SerializeField] private TextMeshProUGUI _timerForDailyRewards;
      
        /// <summary>
        /// Last seconds value written to the daily rewards label. It starts at -1, so the first
        /// positive timer always writes the text.
        /// </summary>
        int _arenaDailyRewardsSecondsLeft = -1;

        public override Rect BackButtonRect()
        {
            return new Rect(-140f, 0f, -310f, 50f);
        }

        protected override void Awake()
        {
            // Subscribing to drag end lets swiping between tabs update CurrentTab, the button
            // highlight and the labels.
            _centerOnChild.OnDragEndEvent += OnDragEnd;
            ListenToEvents(GameEventType.HeroStatsChanged);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                    SetupArenaFightsCount();
                    SetArenaTickets();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private void OnDragEnd(Transform centeredObject)
        {
            // Drag end can arrive while the panel is being torn down; this guard stops any UI work
            // in that case.
            if (centeredObject == null || transform == null || transform.Destroyed())
                return;

            var newTab = (Tab) _centerOnChild.GetCurrentIndex();

            CurrentTab = newTab;
            SetupCurrentButton();
            SetupCorrectLabels();

            // Snaps to the index just detected, so the view settles on the tab that became
            // current.
            _centerOnChild.Snap((int) CurrentTab, false);

            SetupDetailsSwitch();
        }

        /// <summary>
        /// force is passed straight to Snap. Button clicks use false, and SetupAll uses true.
        /// </summary>
        private void SwitchTab(Tab tab, bool force = false)
        {
            CurrentTab = tab;
            SetupCurrentButton();
            SetupCorrectLabels();

            _centerOnChild.Snap((int) CurrentTab, force);
        }

        private void SetupCurrentButton()
        {
            var index = (int) CurrentTab;

            // Returning early avoids calling SetActive again on the button that is already
            // highlighted.
            if (_previousTabIndex == index)
                return;

            // The range check covers the initial -1. The new tab's index is not checked and must
            // be within _buttons.
            if (_previousTabIndex >= 0 && _previousTabIndex < _buttons.Count)
            {
                _buttons[_previousTabIndex].Deactivate();
            }

            _buttons[index].SetActive();
            _previousTabIndex = index;
        }

        private void SetupCorrectLabels()
        {
            if (_leagueTitleName != null)
            {
                _leagueTitleName.text = League == null ? string.Empty : Lexicon.Get(LexiconTags.T_LEADERBOARD_TITLE_LEAGUE, League.Name);
            }

            if (_subTitleLabel != null)
            {
                // AllLeagues shows the leaderboards title and Ranking shows the leaderboard title.
                // Anything else, which is Rewards, shows the rewards title in upper case.
                _subTitleLabel.text = CurrentTab == Tab.AllLeagues ? Lexicon.Get(LexiconTags.T_LEADERBOARDS) : CurrentTab == Tab.Ranking ? Lexicon.Get(LexiconTags.T_LEADERBOARD) : Lexicon.Get(LexiconTags.T_REWARDS).ToUpper();
            }
        }

        /// <summary>
        /// Read fresh on every access, so it reflects whatever RequestData loaded. The code handles
        /// null when the hero's league is not known.
        /// </summary>
        private static PvpLeague League
        {
            get { return GameMaster.World.Leagues.GetHeroLeague(); }
        }

        /// <summary>
        /// Both ranking views stay hidden until data arrives, and SetupAll then shows the right
        /// one. The cup is set from the data already present and set again after loading.
        /// </summary>
        protected override void OnEnable()
        {
            _rankingTabBehaviour.gameObject.Deactivate();
            _unrankedTabBehaviour.gameObject.Deactivate();

            _unrankedHero.Deactivate();

            SetupCup();

            RequestData(SetupAll);

            base.OnEnable();
        }

        /// <summary>
        /// For a ranked hero whose league is already loaded, onFinish runs at once with no request.
        /// Otherwise one ranking request for the hero's league number and index is sent. For an
        /// unranked hero, the unranked ranking is always requested from position 0. Enemies are
        /// then requested only if the league has none. Loading input is blocked while requests run
        /// and unblocked before onFinish, which may be null.
        /// </summary>
        public static void RequestData(Action onFinish)
        {
            if (!GameMaster.Hero.Stats.IsUnranked)
            {
                // This static flag on the ranking tab is set on every ranked call, including the
                // path that needs no request.
                QLLeagueRankingBehaviour.SetInitialPositionOnHero = true;
                if (GameMaster.World.Leagues.GetHeroLeague() != null)
                {
                    if(onFinish != null)
                        onFinish();
                    
                    return;
                }
                
                InputBlocker.StartBlocking(BlockGroup.Loading);
                GameMaster.Network.SendRequest(new PvpGetLeagueRankingDataRequest(GameMaster.Hero.Stats.LeagueNumber, GameMaster.Hero.Stats.LeagueIndex), req =>
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    
                    if(onFinish != null)
                        onFinish();

                }, false, true);
            }
            else
            {
                InputBlocker.StartBlocking(BlockGroup.Loading);
                // The block started here is ended in one of two places. It ends in this callback
                // when enemies are already known; otherwise it ends in the enemies request's
                // callback.
                GameMaster.Network.SendRequest(new PvpGetUnrankedRankingRequest(0, QLLeagueUnrankedRanking.COUNT_OF_REQUESTED_POSITIONS, true), req =>
                {
                    if (GameMaster.World.Leagues.GetHeroLeague() != null)
                    {
                        var unrankedEnemies = GameMaster.World.Leagues.GetHeroLeague().GetUnrankedEnemies();
                        if (unrankedEnemies != null && unrankedEnemies.Count > 0)
                        {
                            InputBlocker.EndBlocking(BlockGroup.Loading);
                            if (onFinish != null)
                                onFinish();
                            return;
                        }
                    }
                    
                    // Enemies are fetched only when none are cached once the ranking has arrived.
                    GameMaster.Network.SendRequest(new PvpGetUnrankedEnemiesRequest(), req2 =>
                    {
                        InputBlocker.EndBlocking(BlockGroup.Loading);

                        if (onFinish != null)
                            onFinish();

                    }, false, true);
                }, false, true);
            }
        }

        private void SetupAll()
        {
            // SetupAll runs as a network callback and may fire after the panel is destroyed.
            // Unity's overloaded == makes this == null true in that case.
            if (this == null || this.Destroyed())
                return;
            
            TryShowPromotionInfoPopup();

            if (_horizontalView != null)
            {
                _horizontalView.enabled = true;
            }

            _arenaFightsSecondsLeft = -1;
            _arenaReloadSecondsLeft = -1;

            SetLabels();
            SetupArenaFightsCount();
            SetupCurrentButton();
            SetupHeroLeagueRanking();
            SetupHeroLeagueRewards();
            SetupCup();
            SetupDailyRewards();
            UpdateArenaFightTimer();
            UpdateTryoutsReload();
            UpdateDailyRewardsTimer();
            SetupUnranked();
            // Forced switch to the stored tab after all content is built, so the scroll lands on
            // the tab from the last visit.
            SwitchTab(CurrentTab, true);
            SetupDetailsSwitch();
            SetupAreDetailsEnabledSwitch();
            SetArenaTickets();
        }

        private void SetupUnranked()
        {
            var isUnranked = GameMaster.Hero.Stats.IsUnranked;
            _unrankedHero.ChangeActive(isUnranked);
            var currentOffset = _scrollContent.offsetMax;
            // For example, an unranked hero gets offsetMax.y = _unrankedOffset and a ranked hero
            // gets 178 by default. The x component is kept.
            currentOffset.y = isUnranked ? _unrankedOffset : _leagueOffset;
            _scrollContent.offsetMax = currentOffset;
        }

        private void TryShowPromotionInfoPopup()
        {
            if (GameMaster.World.PvpLeaguePromotionInfo.IsReadyToShow && !PopupManager.Instance.IsPopupVisible(PopupType.PvpLeaguePromotionInfoPopup))
            {
                PopupManager.Instance.ShowPopup(PopupType.PvpLeaguePromotionInfoPopup);
            }
        }

        private void UpdateArenaFightTimer()
        {
            var secondsLeft = Timer.GetSecondsLeft(TimerType.ArenaFightRenew);

            // A countdown at or below zero hides the label entirely instead of showing zero.
            if (secondsLeft <= 0)
            {
                _arenaFightsTimer.gameObject.Deactivate();
                return;
            }

            if (_arenaFightsSecondsLeft == secondsLeft)
                return;

            _arenaFightsTimer.gameObject.Activate();
            _arenaFightsTimer.text = string.Format(ARENA_FIGHT_TIMER_FORMAT, StringFormatter.TimeWithSymbols(secondsLeft));
        }
      
        private void UpdateDailyRewardsTimer()
        {
            int rewardTimer = GameMaster.World.PvpMaintenance.SecondsLeftToRewardsGiving;

            // For unranked heroes or a finished countdown, the label is cleared. It is checked
            // first so empty text is not reassigned every frame.
            if (GameMaster.Hero.Stats.IsUnranked || rewardTimer <= 0)
            {
                if (_timerForDailyRewards.text != string.Empty)
                {
                    _timerForDailyRewards.text = string.Empty;
                }

                return;
            }

            // The text is rebuilt only when the seconds value changes. In practice that is about
            // once per second rather than every frame.
            if (_arenaDailyRewardsSecondsLeft == rewardTimer)
                return;

            _arenaDailyRewardsSecondsLeft = rewardTimer;
            _timerForDailyRewards.text = Lexicon.GetByTextTag("I_DAILY_REWARDS_IN", QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(_arenaDailyRewardsSecondsLeft));
        }

        private void UpdateTryoutsReload()
        {
            // The same StartIn countdown goes to the tryouts label for unranked heroes and to the
            // league label otherwise. Missing labels are skipped.
            int reloadTimer = GameMaster.World.PvpMaintenance.StartIn;

            if (_arenaReloadSecondsLeft == reloadTimer)
                return;
            
            string text = Lexicon.GetByTextTag("I_UNRANKED_RELOAD_TIME", QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(reloadTimer));

            if (GameMaster.Hero.Stats.IsUnranked)
            {
                if (_tryoutsReload != null)
                {
                    _tryoutsReload.text = text;
                }
            }
            else
            {
                if (_leagueReload != null)
                {
                    _leagueReload.text = text;
                }
            }
        }


        /// <summary>
        /// Polling every frame keeps the three timer labels current while the panel is active.
        /// </summary>
        protected void Update()
        {
            UpdateArenaFightTimer();
            UpdateTryoutsReload();
            UpdateDailyRewardsTimer();
        }

        private void SetArenaTickets()
        {
            var ticketCount = GameMaster.Hero.Gear.GetUsableItemCount(GearItem.ItemEffect.LeagueFight);
            _arenaTickets.text = string.Format("x{0}", ticketCount);
        }

        private void SetLabels()
        {
            _dailyRewardsName.text = Lexicon.GetByTextTag("T_DAILY_BONUS_HEADER");
            _fightsLeft.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_FIGHTS_LEFT);
        }

        private void SetupArenaFightsCount()
        {
            // For example, 2 possible fights with five sword objects shows indices 0 and 1 and
            // hides 2 to 4.
            var heroPossibleFights = GameMaster.Hero.Stats.PvpPossibleLeagueBattles;

            for (int i = 0, iMax = _swordsActive.Length; i < iMax; i++)
            {
                _swordsActive[i].ChangeActive(i < heroPossibleFights);
            }
        }

        private void SetupDailyRewards()
        {
            // Unranked heroes and an unknown league get no daily reward row, and passing null
            // hides every reward slot.
            if (GameMaster.Hero.Stats.IsUnranked || League == null)
            {
                _dailyRewardsName.gameObject.Deactivate();
                UpdateRewardItems(null);
                return;
            }

            _dailyRewardsName.gameObject.Activate();

            List<PvpReward> rewards = GameMaster.World.PvpRewards.GetLeagueRewards(League.Number);
            int currentPosition = League.GetCurrentHeroLeaguePosition();

            // The first tier whose inclusive position range holds the hero wins. For example,
            // position 7 matches a tier of 4–10. If no tier matches, the icons are hidden.
            for (int i = 0, iMax = rewards.Count; i < iMax; i++)
            {
                var reward = rewards[i].RankingReward;

                if (reward == null)
                {
                    continue;
                }

                if (currentPosition >= reward.FirstRewardedPosition &&
                    currentPosition <= reward.LastRewardedPosition)
                {
                    UpdateRewardItems(reward.Reward);
                    return;
                }
            }

            UpdateRewardItems(null);
            return;
        }

        private void UpdateRewardItems(Reward reward)
        {
            // The item list is reversed, then gold and gems are appended to its end, so they fill
            // the later slots. A null reward gives no list and hides every parent.
            var visibleRewards = reward == null ? null : reward.AllItems();
            visibleRewards?.Reverse();
            
            if (visibleRewards != null && reward.GoldReward > 0)
            {
                var gold = GearItem.CreateGoldItem(reward.GoldReward);
                visibleRewards.Add(gold);
            }

            if (visibleRewards != null && reward.PremiumReward > 0)
            {
                var gems = GearItem.CreateGemsItem(reward.PremiumReward);
                visibleRewards.Add(gems);
            }
            
            // Only as many items as there are parents are shown, and extra items are dropped. For
            // example, 2 items with 3 parents hides the third parent.
            for (int i = 0; i < _rewardParents.Length; i++)
            {
                var rewardParent = _rewardParents[i];
                var itemReward = visibleRewards != null && i < visibleRewards.Count ? visibleRewards[i] : null;
                rewardParent.gameObject.ChangeActive(itemReward != null);

                if (itemReward == null)
                {
                    continue;
                }

                // An icon is created under its parent the first time that slot is filled and is
                // reused by index on later calls.
                var icon = i < _rewards.Count ? _rewards[i] : null;

                if (icon == null)
                {
                    icon = ResourceLoader.CreateIcon(rewardParent);
                    _rewards.Add(icon);
                }
                
                icon.Set(new QLItemIcon.Config()
                {
                    Item = itemReward,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                    IconSize = (int)rewardParent.sizeDelta.x
                });
            }
        }


        /// <summary>
        /// Cups are indexed by league number minus one, and the last entry is used for unranked
        /// heroes. For example, league 2 shows _cupIcons[1].
        /// </summary>
        private void SetupCup()
        {
            foreach (var go in _cupIcons.Each())
            {
                go.Deactivate();
            }

            if (GameMaster.Hero.Stats.IsUnranked)
            {
                _cupIcons[_cupIcons.Count - 1].Activate();
                return;
            }

            // An unknown league, or a number below 1, leaves every cup hidden.
            if (League == null || League.Number < 1)
            {
                return;
            }
            
            _cupIcons[League.Number - 1].Activate();
        }

        private void SetupHeroLeagueRanking()
        {
            
            // This only logs. A ranked hero still gets the ranking tab set up with a null league.
            if (League == null)
            {
                Log.Message(MessageType.Warning, "Hero League is null. (number:index) (", GameMaster.Hero.Stats.LeagueNumber, ":", GameMaster.Hero.Stats.LeagueIndex, ")");
            }
            
            if (GameMaster.Hero.Stats.IsUnranked)
            {
                _rankingTabBehaviour.gameObject.Deactivate();
                _unrankedTabBehaviour.gameObject.Activate();
                _unrankedTabBehaviour.Setup();
            }
            else
            {
                _rankingTabBehaviour.gameObject.Activate();
                _unrankedTabBehaviour.gameObject.Deactivate();
                _rankingTabBehaviour.Setup(League, true);
            }
        }

        private void SetupHeroLeagueRewards()
        {
            // With no known league, both reward tabs are hidden, whether the hero is ranked or
            // unranked.
            if (League == null)
            {
                Log.Message(MessageType.Warning, "Hero League is null. (number:index) (", GameMaster.Hero.Stats.LeagueNumber, ":", GameMaster.Hero.Stats.LeagueIndex, ")");
                _rewardsTabBehaviour.gameObject.Deactivate();
                _unrankedRewardsTabBehaviour.gameObject.Deactivate();
                return;
            }

            if (GameMaster.Hero.Stats.IsUnranked)
            {
                _unrankedRewardsTabBehaviour.gameObject.Activate();
                _rewardsTabBehaviour.gameObject.Deactivate();
            }
            else
            {
                _unrankedRewardsTabBehaviour.gameObject.Deactivate();
                _rewardsTabBehaviour.gameObject.Activate();   
                _rewardsTabBehaviour.Setup(League.Number);
            }
        }
        
        public void OnClickLeagueRankingButton()
        {
           SwitchTab(Tab.Ranking);
        }

        public void OnClickRewardsButton()
        {
            SwitchTab(Tab.Rewards);
        }
        
        public void OnClickAllLeagues()
        {
            SwitchTab(Tab.AllLeagues);
        }

        public void OnClickPvpHistoryButton()
        {
            // For example, history updated 4 seconds ago opens the popup from cached data, while
            // 15 seconds triggers a new request first. Math.Abs makes a timestamp ahead of the
            // clock count too.
            if (Math.Abs(GameMaster.World.PvpLeagueBattleHistory.UpdateTimestamp - Timer.Timestamp()) <= SECONDS_TO_NEXT_UPDATE_OF_HISTORY_BATTLES)
            {
                PopupManager.Instance.ShowPopup(PopupType.PvpBattleHistory);
                return;
            }
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new PvpGetLeagueBattleHistoryRequest(),
                req =>
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    PopupManager.Instance.ShowPopup(PopupType.PvpBattleHistory);
                }, false, true);
        }

        private void SetupDetailsSwitch()
        {
            // The details button is shown only on the ranking tab for a known ranked league. It is
            // re-evaluated in SetupAll and OnDragEnd.
            _isDetailsButtonActive.Value = CurrentTab == Tab.Ranking && League != null && !League.IsUnranked;
        }

        private void SetupAreDetailsEnabledSwitch()
        {
            _areDetailsEnabled.Value = GameplaySettings.AreRankingDetailsEnabled.Get();
        }

        /// <summary>
        /// Flips the stored setting, refreshes the switch from it, and raises
        /// LeagueHeroDetailsChanged for other views to react to.
        /// </summary>
        public void OnClickDetailsButton()
        {
            var areRankingDetailsEnabled = !GameplaySettings.AreRankingDetailsEnabled.Get();
            GameplaySettings.AreRankingDetailsEnabled.Set(areRankingDetailsEnabled);
            SetupAreDetailsEnabledSwitch();
            GameMaster.Events.Rise(GameEventType.LeagueHeroDetailsChanged);
        }
    }
}
