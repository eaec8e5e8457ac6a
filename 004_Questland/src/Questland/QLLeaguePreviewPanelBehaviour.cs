/*
 * Shows one league's ranking panel: a cup icon, a bottom row of sub-league buttons and a
 * horizontal snapping strip of ranking tabs, one per sub-league. OnEnable resets to the first
 * sub-league, builds or reuses the buttons and tabs, then calls SwitchTab. SwitchTab, reached from
 * a button click or a drag end, clamps the index, highlights the button, loads the tab's data and
 * snaps the strip to it. The selected league and tab index are static, so they are shared by every
 * instance and must be set before the panel is enabled.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// launchable league ranking panel
    /// </summary>
    public class QLLeaguePreviewPanelBehaviour : GenericPanel
    {
        #region Exposed to editor

        [SerializeField]
        private GameObject _exitButtonParent;

        [SerializeField]
        private Button _rewardsButton;

        [SerializeField]
        private TextMeshProUGUI _subTitleLabel;

        [SerializeField]
        private TextMeshProUGUI _leagueTitleName;

        [SerializeField]
        private TextMeshProUGUI _rewardsLabel;

        [SerializeField]
        private ScrollRectEx _horizontalView;

        [SerializeField]
        private ScrollRectSnap _centerOnChild;

        [SerializeField]
        private List<GameObject> _cupIcons;

        #endregion Exposed to editor

        /// <summary>
        /// Exposed to editor
        /// </summary>
        [SerializeField]
        private GameObject _bottomButtonPrefab;

        /// <summary>
        /// Exposed to editor
        /// </summary>
        [SerializeField]
        private QLGrid _bottomMenuGrid;

        /// <summary>
        /// Exposed to editor
        /// </summary>
        [SerializeField]
        private QLGrid _horizontalGrid;

        /// <summary>
        /// exposed to editor
        /// </summary>
        [SerializeField]
        private ScrollRectEx _horizontalScrollRect;

        /// <summary>
        /// exposed to editor
        /// </summary>
        [SerializeField]
        private GameObject _spawnedLeagueTabParent;

        /// <summary>
        /// exposed to editor
        /// </summary>
        [SerializeField]
        private GameObject _leagueTabPrefab;

        /// <summary>
        /// Bottom buttons are keyed by zero-based tab index (0, 1, 2), unlike the ranking tabs
        /// below.
        /// </summary>
        private readonly Dictionary<int, QLLeaguePreviewBottomMenuButton> _spawnedBottomButtons = new Dictionary<int, QLLeaguePreviewBottomMenuButton>();

        /// <summary>
        /// Ranking tabs are keyed by one-based sub-league number (1, 2, 3), so lookups use
        /// CurrentSubLeagueNumber rather than CurrentTabIndex.
        /// </summary>
        private readonly Dictionary<int, QLLeagueRankingBehaviour> _spawnedLeagueRankingTabs = new Dictionary<int, QLLeagueRankingBehaviour>();

        /// <summary>
        /// Static and read by every instance; callers set it before the panel opens to choose which
        /// league is shown.
        /// </summary>
        public static int LeagueNumber = 1;

        private static int _currentSubLeagueNumber;     
        private static int _currentIndex;
        /// <summary>
        /// Last tab whose data was loaded; OnTabSwitched compares against it to skip reloading the
        /// same tab.
        /// </summary>
        private static int _lastViewedIndex = 0;    // 紀錄用


        public static int CurrentTabIndex
        {
            get { return _currentIndex; }
            // Stores the index and the matching one-based sub-league number, then clamps both into
            // range. With 3 sub-leagues, 5 becomes index 2 and sub-league 3, and -1 becomes index
            // 0 and sub-league 1. With zero sub-leagues the upper clamp runs last and leaves index
            // -1 and sub-league 0.
            set
            {
                _currentIndex = value;
                _currentSubLeagueNumber = _currentIndex + 1;        //  0,1,2 -> 1,2,3

                if (_currentIndex < 0) 
                { 
                    _currentIndex = 0;
                    _currentSubLeagueNumber = 1;
                }

                if (_currentIndex > SubLeaguesCount - 1)
                { 
                    _currentIndex = SubLeaguesCount - 1; 
                    _currentSubLeagueNumber = SubLeaguesCount; 
                }
            }
        }
        private static int CurrentSubLeagueNumber { get { return _currentSubLeagueNumber; } }
        /// <summary>
        /// Queried on every read, so the clamp always uses the count for the current LeagueNumber.
        /// </summary>
        private static int SubLeaguesCount { get { return PvpLeagues.GetSubleaguesCount(LeagueNumber); } }


        protected override void Awake()
        {
            // Subscribed before base.Awake so that a swipe ending on a tab selects it just like a
            // button click does.
            _centerOnChild.OnDragEndEvent += OnDragEnd;
            SpawnExitButton();
            base.Awake();
        }

        private void OnDragEnd(Transform centeredObject)
        {
            // The snap component reports which child it centred; passing that index back through
            // SwitchTab keeps the button highlight and the loaded data in line with what was
            // dragged into view.
            CurrentTabIndex = _centerOnChild.GetCurrentIndex();
            SwitchTab(CurrentTabIndex);
        }


        protected override void UpdateLocalization()
        {
            _rewardsLabel.text = Lexicon.Get(LexiconTags.T_REWARDS);
            // The title combines the league's name with a localized suffix, both upper-cased.
            _leagueTitleName.text = PvpLeagues.GetLeagueName(LeagueNumber).ToUpper() + " " + Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_LEAGUE).ToUpper();
            _subTitleLabel.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_SUBTITLE_LEADERBOARD).ToUpper();

            base.UpdateLocalization();
        }


        /// <param name="index">subleague order, index = 2 means third subleague</param>
        private void SwitchTab(int index, bool force = false)
        {
            // The order matters: the index is clamped first so that the button highlight, the data
            // load and the snap all use the same clamped value. The force flag is passed only to
            // Snap.
            CurrentTabIndex = index;
            SetupCurrentButton();
            OnTabSwitched();
            _centerOnChild.Snap(CurrentTabIndex, force);
        }

        private void OnTabSwitched()
        {
            // Repeated selection of the already-loaded tab does nothing; OnEnable sets the stored
            // value to -1 so that the first switch to tab 0 still loads.
            if (_lastViewedIndex == CurrentTabIndex)
            {
                return;
            }
            _lastViewedIndex = CurrentTabIndex;

            QLLeagueRankingBehaviour currentTab;
            // A tab that failed to spawn has no entry, so nothing is loaded for it.
            if (!_spawnedLeagueRankingTabs.TryGetValue(CurrentSubLeagueNumber, out currentTab))
            {
                return;
            }

            var selectedLeague = GameMaster.World.Leagues.GetLeague(LeagueNumber, CurrentSubLeagueNumber);

            // Data already held for this sub-league is shown at once without a request.
            if (selectedLeague != null)
            {
                currentTab.Setup(selectedLeague);
                return;
            }

            // When no cached data exists and PvP is under maintenance, the panel gives way to the
            // maintenance screen instead of sending a request.
            if (GameMaster.World.PvpMaintenance.IsMaintenanceNow)
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ArenaMaintenance, null, null, false);
                return;
            }

            // Input stays blocked until the callback runs, which keeps further tab switches from
            // happening while the request is in flight.
            InputBlocker.StartBlocking(BlockGroup.Loading);

            GameMaster.Network.SendRequest(new PvpGetLeagueRankingDataRequest(LeagueNumber, CurrentSubLeagueNumber),
                (PvpGetLeagueRankingDataRequest request) =>
                {
                    // Blocking ends whether or not the request succeeds; on failure the tab keeps
                    // whatever it showed before.
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    if (!request.IsSucces())
                    {
                        return;
                    }

                    // The league is read again from the world store after the response and is set
                    // on the tab captured before the request.
                    selectedLeague = GameMaster.World.Leagues.GetLeague(LeagueNumber, CurrentSubLeagueNumber);
                    currentTab.Setup(selectedLeague);
                });
        }

        private void SetupCurrentButton()
        {

            // Every button is cleared first, so that at most one button stays highlighted.
            foreach (var item in _spawnedBottomButtons.Each())
            {
                item.Value.Selected(false);
            }

            QLLeaguePreviewBottomMenuButton selectedButton;

            if (_spawnedBottomButtons.TryGetValue(CurrentTabIndex, out selectedButton))
            {
                selectedButton.Selected(true);
            }
        }


        protected override void OnEnable()
        {
            _rewardsButton.enabled = true;

            // Each opening starts at the first sub-league and forces the snap, whichever tab was
            // selected the last time the panel was open.
            CurrentTabIndex = 0;
            _lastViewedIndex = -1;
            SetupCup();
            SetupButtons();
            SetupLeagueTabs();

            SwitchTab(CurrentTabIndex, true);

            base.OnEnable();
        }

        private void SetupCup()
        {
            foreach (var icon in _cupIcons.Each())
            {
                icon.Deactivate();
            }

            if (LeagueNumber < 1)
            {
                return;
            }

            // Cups are indexed from zero, so league 2 turns on _cupIcons[1].
            _cupIcons[LeagueNumber - 1].Activate();
        }


        private void SetupButtons()
        {
            // Buttons are reused across openings; ones left from a league with more sub-leagues
            // stay hidden.
            foreach (var item in _spawnedBottomButtons.Each())
            {
                item.Value.gameObject.SetActive(false);
            }

            // Button i stands for sub-league i + 1. Buttons spawned earlier are reactivated by
            // GetButton, and any with a higher index stay hidden.
            for (int i = 0, max = SubLeaguesCount; i < max; ++i)
            {
                var button = GetButton(i);

                if (button == null)
                {
                    continue;
                }

                // The loop variable is copied so that each click delegate captures its own index
                // instead of the shared loop counter.
                int buttonIndex = i;

                button.SetIndex(i + 1, LeagueNumber);
                button.UpdateText(PvpLeagues.GetLeagueName(LeagueNumber).ToUpper() + "\n" + Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_LEAGUE).ToUpper());
                button.SetDelegate(() => OnClickButton(buttonIndex));
            }

            _bottomMenuGrid.SortedReposition();
        }

        private void SetupLeagueTabs()
        {
            foreach (var item in _spawnedLeagueRankingTabs.Each())
            {
                item.Value.gameObject.SetActive(false);
            }

            // The loop runs from one because tabs are keyed by sub-league number, matching the
            // second argument of GetLeague.
            for (int i = 1, max = SubLeaguesCount; i <= max; ++i)   // i = 1, 2, 3
            {
                var button = GetRankingTab(i);

                if (button == null)
                {
                    continue;
                }

                var league = GameMaster.World.Leagues.GetLeague(LeagueNumber, i);

                // Sub-leagues whose data is not loaded yet are left as they are; OnTabSwitched
                // requests the data when such a tab is selected.
                if (league != null)
                {
                    button.Setup(league);
                }
            }

            if (_horizontalGrid != null)
            {
                _horizontalGrid.SortedReposition();
            }
        }


        private QLLeaguePreviewBottomMenuButton GetButton(int i)
        {
            QLLeaguePreviewBottomMenuButton buttonButton;
            // A cached button is reactivated here, which undoes the hiding done at the start of
            // SetupButtons.
            if (_spawnedBottomButtons.TryGetValue(i, out buttonButton))
            {
                buttonButton.gameObject.SetActive(true);
                return buttonButton;
            }

            GameObject button = Instantiate(_bottomButtonPrefab);
            if (button == null)
            {
                Log.Message(MessageType.Error, "Button Prefab is null");
                return null;
            }

            _bottomMenuGrid.AddChild(button.transform);
            // The object is named from its key, padded with leading zeros by StringFormatter.
            button.name = StringFormatter.AddLeadingZeros(i, 4);

            buttonButton = button.GetComponent<QLLeaguePreviewBottomMenuButton>();
            if (buttonButton == null)
            {
                Log.Message(MessageType.Warning, "spawned Button dont have correct behaviour");
                return null;
            }

            // A button is cached only when it has the expected component. If the lookup fails,
            // null is returned and the spawned object is left in the grid.
            _spawnedBottomButtons[i] = buttonButton;

            return buttonButton;
        }

        private QLLeagueRankingBehaviour GetRankingTab(int i)
        {
            QLLeagueRankingBehaviour tabBehaviour;
            if (_spawnedLeagueRankingTabs.TryGetValue(i, out tabBehaviour))
            {
                tabBehaviour.gameObject.SetActive(true);
                return tabBehaviour;
            }

            GameObject tab;
            if (_spawnedLeagueTabParent != null)
            {
                // Instantiating with worldPositionStays set to false keeps the prefab's local
                // layout under the parent.
                tab = Instantiate(_leagueTabPrefab, _spawnedLeagueTabParent.transform, false);
            }
            else
            {
                tab = Instantiate(_leagueTabPrefab);
            }

            if (tab == null)
            {
                Log.Message(MessageType.Error, "league tab Prefab is null");
                return null;
            }

            // The grid is optional; without one the tab sits only under its parent and no
            // reposition happens in SetupLeagueTabs.
            if (_horizontalGrid != null)
            {
                _horizontalGrid.AddChild(tab.transform);
            }

            tab.name = StringFormatter.AddLeadingZeros(i, 4);

            tabBehaviour = tab.GetComponent<QLLeagueRankingBehaviour>();

            if (tabBehaviour == null)
            {
                Log.Message(MessageType.Warning, "spawned league tab dont have correct behaviour");
                return null;
            }

            _spawnedLeagueRankingTabs[i] = tabBehaviour;

            return tabBehaviour;
        }


        private void SpawnExitButton()
        {
            if (_exitButtonParent == null)
            {
                return;
            }

            // The exit button is spawned from a shared popup button prefab, not placed in the
            // panel's own hierarchy.
            var button = SpawnUUIButton(_exitButtonParent, ResourceLoader.CustomButtons.Exit);
            if (button != null)
            {
                button.onClick.AddListener(OnClickClose);
            }
        }

        private Button SpawnUUIButton(GameObject parent, ResourceLoader.CustomButtons type)
        {
            if (parent == null)
            {
                Log.Message(MessageType.Warning, "no parent for " + type + " button in gameObject  : " + gameObject.name);
                return null;
            }

            GameObject prefab = ResourceLoader.LoadPopupButton(type);
            if (prefab == null)
            {
                Log.Message(MessageType.Warning, "button to spawn null, in gameObject  : " + gameObject.name + ", button type: " + type);
                return null;
            }

            var spawned = Instantiate(prefab);
            if (spawned == null)
            {
                Log.Message(MessageType.Warning, "spawned button is null, in gameObject  : " + gameObject.name + ", button type: " + type);
                return null;
            }

            // The spawned button takes the panel's layer. After parenting, its anchored position,
            // scale and rotation are reset so that it sits centred on the parent at normal size.
            ResourceLoader.SetLayer(spawned.transform, gameObject.layer);

            spawned.transform.SetParent(parent.transform);
            spawned.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            spawned.transform.localScale = Vector3.one;
            spawned.transform.localEulerAngles = Vector3.zero;

            var buttonComponent = spawned.GetComponent<Button>();
            // Each failure step logs a warning and returns null, so callers only attach listeners
            // when they get a non-null result.
            if (buttonComponent == null)
            {
                Log.Message(MessageType.Warning, "button component is null, in gameObject  : " + gameObject.name + ", button type: " + type);
                return null;
            }

            return buttonComponent;
        }



        public void OnClickClose()
        {
            // The league screen is told to open on its all-leagues tab before switching to it.
            QLLeaguePanelBehaviour.CurrentTab = QLLeaguePanelBehaviour.Tab.AllLeagues;
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.League, null, null, false);
        }

        public void OnClickRewardsButton()
        {
            // The rewards button is disabled while the popup is open and re-enabled by the popup's
            // close callback; OnEnable also re-enables it.
            _rewardsButton.enabled = false;
            PopupManager.Instance.ShowPopup(PopupType.PvpLeagueRewards, new QLLeagueRewardPopupBehaviour.Config() { LeagueNumber = LeagueNumber }, () => _rewardsButton.enabled = true);
        }

        public void OnClickButton(int index)
        {
            SwitchTab(index, false);
        }
    }
}
