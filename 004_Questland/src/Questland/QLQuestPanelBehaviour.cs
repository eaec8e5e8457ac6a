/*
 * Runs the quest panel, a horizontally snapping scroll of quest pages with a tab button for each
 * quest type, badges on the tabs and a lock overlay for quest events. On enable, the QuestEvents
 * flag decides whether the goals page or the quest-events page is present. _panels is edited to
 * match, and then the panel centers on the last remembered tab. Tabs change either by button
 * through CenterOnTab, which snaps and saves the type, or by dragging through OnDragEnd, which
 * reads the type from the snapped page. Both paths update CurrentQuestType, whose setter moves the
 * tab marker, and SetMenuButtons, which disables and darkens the active tab button.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLQuestPanelBehaviour : GenericPanel
    {
        [SerializeField] private Transform _badgeCountDailyTasks;
        [SerializeField] private Transform _badgeCountQuests;
        [SerializeField] private Transform _badgeDoneQuests;
        [SerializeField] private Transform _badgeCountGoals;
        [SerializeField] private Transform _badgeDoneQuestEvents;

        /// <summary>
        /// CenterOnTab passes indices in this list to the snap component, so the list order must
        /// follow the pages in the scroll.
        /// </summary>
        [SerializeField] private List<QLQuestPageBase> _panels;
        [SerializeField] private QLQuestPageBase _goalsPanel;
        [SerializeField] private QLQuestPageBase _questEventsPanel;

        [SerializeField] private Button _buttonDailyQuests;
        [SerializeField] private Button _buttonQuests;
        [SerializeField] private Button _buttonGoals;
        [SerializeField] private Button _buttonQuestEvents;
        [SerializeField] private QLButtonLoader _buttonEnter;

        [SerializeField] private TextMeshProUGUI _labelDailyQuests;
        [SerializeField] private TextMeshProUGUI _labelQuests;
        [SerializeField] private TextMeshProUGUI _labelGoals;
        [SerializeField] private TextMeshProUGUI _labelQuestEvents;
        [SerializeField] private TextMeshProUGUI _labelTimer;
        [SerializeField] private TextMeshProUGUI _stampShopTitle;
        [SerializeField] private TextMeshProUGUI _stampShopSubTitle;

        [SerializeField] private ScrollRectEx _view;
        [SerializeField] private ScrollRectSnap _horizontalCenter;

        [SerializeField] private List<GameObject> _qmarksOfQuests;
        [SerializeField] private string _unlockQuestEventsTextTag;
        [SerializeField] private TextMeshProUGUI _unlockQuestEvenetsLabel;
        [SerializeField] private GameObject _unlockQuestEventsPanel;

        /// <summary>
        /// Maps a quest type to its marker in _qmarksOfQuests, which needs at least four entries.
        /// The indices do not follow the listing order: Goal uses marker 2 and Quest uses marker 1.
        /// </summary>
        private readonly Dictionary<QuestType, int> _indexOfQmarksForQuestType = new Dictionary<QuestType, int>()
        {
            { QuestType.DailyTask, 0 },
            { QuestType.Goal, 2 },
            { QuestType.Quest, 1 },
            { QuestType.Event, 3 }
        };

        private QuestType _currentQuestType;

        private QuestType CurrentQuestType
        {
            get => _currentQuestType;
            // Every marker is hidden before the mapped one is shown, so at most one marker is
            // visible; a type missing from the map leaves all markers hidden.
            set
            {
                _currentQuestType = value;
                for (var i = 0; i < _qmarksOfQuests.Count; i++)
                {
                    _qmarksOfQuests[i].SetActive(false);
                }

                if (_indexOfQmarksForQuestType.TryGetValue(_currentQuestType, out var index))
                {
                    _qmarksOfQuests[index].SetActive(true);
                }
            }
        }

        protected override void Awake()
        {
            this.ListenToEvents(GameEventType.LocalizationChanged);
            CreateBadges();
            base.Awake();
        }

        protected override void OnEnable()
        {
            // The QuestEvents flag swaps the goals tab for the quest-events tab, toggling the
            // page, its button and its label together.
            _goalsPanel.gameObject.SetActive(!GameMaster.Flags.QuestEvents);
            _buttonGoals.gameObject.SetActive(!GameMaster.Flags.QuestEvents);
            _labelGoals.gameObject.SetActive(!GameMaster.Flags.QuestEvents);

            _questEventsPanel.gameObject.SetActive(GameMaster.Flags.QuestEvents);
            _buttonQuestEvents.gameObject.SetActive(GameMaster.Flags.QuestEvents);
            _labelQuestEvents.gameObject.SetActive(GameMaster.Flags.QuestEvents);

            // While the feature is locked, the overlay shows the unlock level through the
            // configured text tag; the quest-events page itself stays active.
            if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.QuestEvents))
            {
                _unlockQuestEventsPanel.SetActive(false);
            }
            else
            {
                _unlockQuestEventsPanel.SetActive(true);
                _unlockQuestEvenetsLabel.text = Lexicon.GetByTextTag(_unlockQuestEventsTextTag,
                    GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.QuestEvents));
            }
            

            // This keeps _panels in step with the active pages so the index CenterOnTab snaps to
            // matches a visible page. The Contains check stops the goals page from being added
            // twice over repeated enables, and a re-added page goes to the end of the list.
            if (GameMaster.Flags.QuestEvents)
            {
                _panels.Remove(_goalsPanel);
            }
            else if (!_panels.Contains(_goalsPanel))
            {
                _panels.Add(_goalsPanel);
            }
            
            _stampShopTitle.text = Lexicon.Get(LexiconTags.T_STAMP_SHOP_NAME);
            _stampShopSubTitle.text = Lexicon.Get(LexiconTags.T_STAMP_SHOP_SUBTITLE);
            // This is subscribed on every enable; OnDisable removes it.
            _horizontalCenter.OnDragEndEvent += OnDragEnd;
            OpenDefaultTab();
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (enabled)
            {
                // Inside the enabled check, the scroll is reset to its middle and the drag
                // subscription added in OnEnable is dropped.
                _view.horizontalNormalizedPosition = 0.5f;
                _horizontalCenter.OnDragEndEvent -= OnDragEnd;
            }

            base.OnDisable();
        }

        protected override void UpdateLocalization()
        {
            _labelDailyQuests.text = Lexicon.Get(LexiconTags.T_QUESTS_PANEL_TAB_DAILY_TASKS);
            _labelGoals.text = Lexicon.Get(LexiconTags.T_QUEST_PANEL_TAB_EARN_GEMS);
            _labelQuests.text = Lexicon.Get(LexiconTags.T_QUEST_PANEL_TAB_QUESTS);
            _labelTimer.text = Lexicon.Get(LexiconTags.I_QUESTS_RESET_IN);
            _buttonEnter.UpdateContent(Lexicon.Get(LexiconTags.B_ENTER));
        }

        #region Create badges

        /// <summary>
        /// Runs once from Awake, so each badge is created once per panel instance.
        /// </summary>
        private void CreateBadges()
        {
            CreateGoalsBadge();
            CreateQuestsBadge();
            CreateDailyTaskBadge();
            CreateQuestEventsBadge();
        }

        #endregion

        #region Open tabs

        private void OpenDefaultTab()
        {
            SetMenuButtons();
            SetLocalScrollsToTop();
            // Centers instantly now and again after one frame. The null check skips the second
            // call if the panel was destroyed in between.
            CenterOnTab(GameplaySettings.LastQuestType.Get(), true);

            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                if (this != null)
                {
                    CenterOnTab(GameplaySettings.LastQuestType.Get(), true);
                }
            }, this));
        }

        private void SetLocalScrollsToTop()
        {
        }
        #endregion
        #region Badge creators

        private void CreateGoalsBadge()
        {
            // Each badge config names its parent, the events it reacts to, and a BadgeActions
            // delegate that decides what it shows.
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badgeCountGoals,
                Events = new HashSet<GameEventType>
                {
                    GameEventType.NewAchievementQuests
                },
                DoneDelegate = BadgeActions.IsGoalsRewardAvailable
            });
        }
        
        private void CreateQuestsBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badgeCountQuests,
                Events = new HashSet<GameEventType>
                {
                    GameEventType.NewAchievementQuests,
                    GameEventType.QuestViewed
                },
                CounterDelegate = BadgeActions.QuestsNewCount
            });

            // The quests tab has two badges: a counter from QuestsNewCount and a done marker from
            // IsQuestsRewardAvailable.
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badgeDoneQuests,
                Events = new HashSet<GameEventType>
                {
                    GameEventType.NewAchievementQuests
                },
                DoneDelegate = BadgeActions.IsQuestsRewardAvailable
            });
        }

        private void CreateDailyTaskBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badgeCountDailyTasks,
                Events = new HashSet<GameEventType>
                {
                    GameEventType.NewAchievementQuests,
                    GameEventType.HeroInventoryChanged, 
                    GameEventType.HeroStatsChanged
                },
                DoneDelegate = BadgeActions.IsDailyTaskRewardAvailable
            });
        }

        private void CreateQuestEventsBadge()
        {
            // This is the only badge here that has both a done delegate and an exclamation
            // delegate.
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badgeDoneQuestEvents,
                Events = new HashSet<GameEventType>
                {
                    GameEventType.HeroStatsChanged,
                    GameEventType.HeroInventoryChanged,
                    GameEventType.QuestEventSeen
                },
                DoneDelegate = BadgeActions.QuestEventsDoneDelegate,
                ExclemationDelegate = BadgeActions.QuestEventsExclamationDelegate
            });
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Called when a drag snaps to a page. It ignores a null transform or one without a
        /// QLQuestPageBase, and unlike CenterOnTab it does not save the type to GameplaySettings.
        /// </summary>
        private void OnDragEnd(Transform snappedTransform)
        {
            if (snappedTransform == null)
            {
                return;
            }

            var activeQuestPage = snappedTransform.GetComponent<QLQuestPageBase>();
            if (activeQuestPage == null)
            {
                return;
            }

            CurrentQuestType = activeQuestPage.GetQuestType();
            SetMenuButtons();
        }
        #endregion

        #region Private methods

        private void SetMenuButtons()
        {
            // The active tab's button is made non-interactable with a black label, while the other
            // buttons stay clickable with white labels.
            _buttonGoals.interactable = !(CurrentQuestType == QuestType.Goal);
            _buttonDailyQuests.interactable = !(CurrentQuestType == QuestType.DailyTask);
            _buttonQuests.interactable = !(CurrentQuestType == QuestType.Quest);
            _buttonQuestEvents.interactable = !(CurrentQuestType == QuestType.Event);

            _labelDailyQuests.color = !_buttonDailyQuests.interactable ? Color.black : Color.white;
            _labelGoals.color = !_buttonGoals.interactable ? Color.black : Color.white;
            _labelQuests.color = !_buttonQuests.interactable ? Color.black : Color.white;
            _labelQuestEvents.color = !_buttonQuestEvents.interactable ? Color.black : Color.white;
        }

        #endregion
        #region Unity events

        /// <summary>
        /// Checks every page and snaps to the index of each match. A type absent from _panels, such
        /// as Goal while QuestEvents is on, snaps nothing but is still saved as the last type, and
        /// OpenDefaultTab picks it up next time.
        /// </summary>
        public void CenterOnTab(QuestType type, bool instant = false)
        {
            for (var i = 0; i < _panels.Count; i++)
            {
                if (_panels[i].GetQuestType() == type)
                {
                    _horizontalCenter.Snap(i, instant);
                    CurrentQuestType = type;
                    SetMenuButtons();
                }
            }

            // Opening the events tab also prunes the list of seen quest events.
            if (type == QuestType.Event)
            {
                UpdateMinieventsGs();
            }

            GameplaySettings.LastQuestType.Set(type);
        }

        /// <summary>
        /// Removes seen quest-event IDs that no longer match any current mini event. Example: seen
        /// [4, 7, 9] with events 4 and 9 leaves [4, 9]. The i-- keeps the loop from skipping the
        /// entry that slides into the removed position.
        /// </summary>
        private void UpdateMinieventsGs()
        {
            var events = GameMaster.World.MiniEvents;
            if (events == null)
            {
                return;
            }

            var allEvents = events.GetAll();
            if (allEvents == null)
            {
                return;
            }

            var seen = GameplaySettings.SeenQuestEvents.Get();
            for (var i = 0; i < seen.Count; i++)
            {
                var eventId = seen[i];
                var found = allEvents.Any(x => x.ID == eventId);
                if (!found)
                {
                    seen.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// The tab buttons go through CenterOnTab with an animated snap, unlike the instant snap in
        /// OpenDefaultTab.
        /// </summary>
        public void OpenDailyQuests()
        {
            CenterOnTab(QuestType.DailyTask);
        }

        public void OpenQuests()
        {
            CenterOnTab(QuestType.Quest);
        }

        public void OpenGoals()
        {
            CenterOnTab(QuestType.Goal);
        }
        
        public void OpenQuestEvents()
        {
            if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.QuestEvents))
            {
            }
            CenterOnTab(QuestType.Event);
        }

        public void OnClickShowBarterShop()
        {
            // The barter shop tab is set before switching to that screen.
            QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.DailyTask);
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarterShop);
        }

        #endregion
    }
}
