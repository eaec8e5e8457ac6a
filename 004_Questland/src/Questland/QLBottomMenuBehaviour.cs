/*
 * Runs the bottom navigation bar of the gameplay UI. Awake subscribes to game events, adds "more"
 * menu buttons to static disabled sets, resolves the chat service and builds every badge. OnEnable
 * then lays out the bar icons once, shows or hides badges by tutorial state, highlights the
 * current screen's button and applies the canvas depth one frame later. Screen changes come in
 * through OnGameEvent and map to a slot index shared by the button, background and blink lists.
 * The public navigation methods close popups or the more menu before asking the switcher to change
 * screen, and the static queries expose the disabled sets to other code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tornelia.Questland.Battle;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.FlowProfiler;

using Tornelia.Questland.Battle;

using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

using static Questland.Tutorial;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    /// Panel behaviour for the bottom bar; it relies on GenericPanel for event listening,
    /// localization refresh and the Awake/OnEnable lifecycle it overrides.
    /// </summary>
    public class QLBottomMenuBehaviour : GenericPanel
    {
        #region Variables:
        #region Serialize Fields

        // FIELDS //

        [Header("Rects to check if they fit")]
        [SerializeField] private List<BottomMenuElement> _bottomMenuElements;

        [Header("Canvases To set Depth")]
        [SerializeField] private Canvas _mainPanelCanvas;
        [Header("Menu More")] // Configuration
        [SerializeField] private QLBottomMenuMoreBehaviour _moreMenu;
        /// <summary>
        /// Indexed by screen slot (values of _screenIndex), in parallel with _buttons and
        /// _blinkAndBumpObjects; missing or null entries are skipped.
        /// </summary>
        [SerializeField] private List<GameObject> _buttonBackgrounds;
        [Header("Badges ")] // Configuration
        [SerializeField] private Transform _heroBadgeCounterParent;
        [SerializeField] private Transform _questsDoneBadgeParent;
        [SerializeField] private Transform _shopBadgeParent;
        [SerializeField] private Transform _moreCountBadgeParent;
        [SerializeField] private Transform _moreDoneBadgeParent;
        [SerializeField] private Transform _mailBadgeParent;
        /// <summary>
        /// Optional second anchor for the mail counter; a null value just skips that badge.
        /// </summary>
        [SerializeField] private Transform _mailBadgeParent2;
        [SerializeField] private Transform _secretCodeBadgeParent;
        [SerializeField] private Transform _homeBadgeParent;
        [SerializeField] private Transform _supportBadgeParent;
        /// <summary>
        /// Optional; when the earn gems flag is off its parent (the button holding it) is added to
        /// the disabled more-menu set in Awake.
        /// </summary>
        [SerializeField] private Transform _earnGemsBadgeParent;
        
        [Header("Buttons:")] // Configuration
        [SerializeField] private List<Button> _buttons;
        /// <summary>
        /// Added to the disabled more-menu set in Awake when achievements are not in use, so this
        /// reference must be assigned.
        /// </summary>
        [SerializeField] private GameObject _achievementsButton;
        
        
        [Header("Localization:")]
        [SerializeField] private TMPro.TextMeshProUGUI _homeButtonTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _heroButtonTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _campaingnButtonTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _questButtonTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _shopButtonTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _moreButtonTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _optionsTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _mailboxTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _dailyBonusTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _rankingsPopupTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _secretCodesTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _supportTitle;
        [SerializeField] private TMPro.TextMeshProUGUI _communityTitle;

        [Header("Blinks And Bumps:")]
        [SerializeField] private List<QLBlinkAndBump> _blinkAndBumpObjects;

        [Header("Other")]
        [SerializeField] private QLChatMinimizedBehaviour _chatMinimized;
        
        [SerializeField] private Animation _questEventNotificationAnimation;
        [SerializeField] private GameObject _questEventNotificationObject;

        /// <summary>
        /// Its enabled state mirrors whether any gear piece can be upgraded.
        /// </summary>
        [SerializeField] private TMPro.TextMeshProUGUI _gearUpgradeSign; // Sign notifiing if there is upgradable item

        #endregion

        #region Private Fields

        /// <summary>
        /// Slot of the highlighted button; starts at 0 (World) and becomes -1 after switching to a
        /// screen missing from _screenIndex.
        /// </summary>
        int _currentScreenIndex;

        /// <summary>
        /// Static, so it is shared by every instance: after the first layout pass no later instance
        /// recomputes icon fitting.
        /// </summary>
        static bool _wasPreparedAlready; // Locks reposition operations - they have to be executed only once

        Chat _chat;

        /// <summary>
        /// Maps screens to bar slots; Options uses slot 5, which GoToMore highlights when the more
        /// menu opens, and screens not listed here highlight nothing.
        /// </summary>
        readonly Dictionary<SceneSwitcher.GameplayScreen, int> _screenIndex = new Dictionary<SceneSwitcher.GameplayScreen, int>
            {
                { SceneSwitcher.GameplayScreen.World, 0 },
                { SceneSwitcher.GameplayScreen.MainHero, 1 },
                { SceneSwitcher.GameplayScreen.BattleMap, 2 },
                { SceneSwitcher.GameplayScreen.Quests, 3 },
                { SceneSwitcher.GameplayScreen.PremiumShops, 4 },
                { SceneSwitcher.GameplayScreen.Options, 5 },
                { SceneSwitcher.GameplayScreen.HallOfFame, 6 },
                { SceneSwitcher.GameplayScreen.Mailbox, 7 }
            };

        /// <summary>
        /// Static and only ever added to here; filled in Awake and by SetupBottomMenuIcons, and
        /// read by IsButtonDisabledInMenuMore.
        /// </summary>
        private static readonly HashSet<Transform> _disabledMoreMenuButtons = new HashSet<Transform>();
        /// <summary>
        /// Element types whose bar icon fitted on screen, so their more-menu copies are reported as
        /// disabled.
        /// </summary>
        private static readonly HashSet<MainMenuElement> _notActiveMenuMoreElements = new HashSet<MainMenuElement>();
        #endregion
        #endregion

        #region Methods

        #region Unity Events

        /// <summary>
        /// The order matters: badges are created last because CreateChatBadges needs _chat, which
        /// is resolved just before.
        /// </summary>
        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged, GameEventType.ScreenChanged, GameEventType.TutorialCompleted, GameEventType.HeroStatsChanged);

            base.Awake();

            // With the flag off the earn gems button (the badge anchor's parent) is treated as
            // disabled in the more menu.
            if (!GameMaster.Flags.EarnGemsBadge) // earn gems not active -> remove it from more menu
            {
                if (_earnGemsBadgeParent != null && _earnGemsBadgeParent.parent != null)
                {
                    _disabledMoreMenuButtons.Add(_earnGemsBadgeParent.parent);
                }
            }

            if (!QLAchievements.Instance.UseAchievements)
            {
                _disabledMoreMenuButtons.Add(_achievementsButton.transform);
            }

            // If no chat is resolved, CreateChatBadges sees the null and skips the chat badges.
            Di.TryResolve(ref _chat);

            CreateBadges();
        }

        /// <summary>
        /// Runs on every enable, while Awake runs once; layout happens before the button highlight
        /// so the fitted icons are in place first.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            SetupBottomMenuIcons();

            SetupBadges();
            SetupGearUpgradeSign();

            // Syncs the highlight with whatever screen is current, because ScreenChanged events
            // fired while disabled may have been missed.
            ActiveteButton(GameMaster.Switcher.CurrentScreen);
            // Re-applies the canvas's own order, which through SetDepth also turns on
            // overrideSorting on the next frame.
            SetDepth(_mainPanelCanvas.sortingOrder);

            GameMaster.Events.Rise(GameEventType.RefreshUnreadMailsBadge); // If page was switched from: {Dailybonus -> explore screen}, the last refresh will be skipped

            // The quest event notification starts hidden on every enable and is shown again only
            // by ShowQuestEventsNotification.
            if (_questEventNotificationObject!=null)
            {
                _questEventNotificationObject.SetActive(false);
            }
        }

        /// <summary>
        /// Defers the change by one frame through the job system, with this panel passed as the
        /// job's owner; when called several times, the job that runs last sets the final order.
        /// </summary>
        public void SetDepth(int depth)
        {
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate
            {
                _mainPanelCanvas.overrideSorting = true;
                _mainPanelCanvas.sortingOrder = depth;
            }, this));
        }

        /// <summary>
        /// Shows and plays the notification, and records it as shown only when the notification
        /// object exists and hero mini events are loaded.
        /// </summary>
        public void ShowQuestEventsNotification()
        {
            if (_questEventNotificationObject != null)
            {
                _questEventNotificationObject.SetActive(true);
                _questEventNotificationAnimation.Play();

                //mark as seen
                if(GameMaster.World.HeroMiniEvents != null)
                {
                    GameMaster.World.HeroMiniEvents.MarkProgressNotificationShown();
                }
            }
        }

        /// <summary>
        /// Hides the notification object again once its animation is over.
        /// </summary>
        public void QuestNotificationAnimationEnded()
        {
            if (_questEventNotificationObject != null)
            {
                _questEventNotificationObject.SetActive(false);
            }
        }

        /// <summary>
        /// Handles the events this bar reacts to itself and then always passes the event on to the
        /// base panel.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.ScreenChanged:
                    // The type check guards the cast, so a ScreenChanged event without a screen
                    // parameter changes nothing.
                    if (gameEvent.Parameter is SceneSwitcher.GameplayScreen)
                        ActiveteButton((SceneSwitcher.GameplayScreen)gameEvent.Parameter);
                    break;
                // Finishing the tutorial may end the state that hid the badges, so their
                // visibility is evaluated again.
                case GameEventType.TutorialCompleted:
                    SetupBadges();
                    break;
                // Both stat and upgrade status changes can alter whether an upgrade is possible.
                case GameEventType.HeroStatsChanged:
                case GameEventType.ItemUpgradeStatus:
                    SetupGearUpgradeSign();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }
        #endregion

        /// <summary>
        /// Overwrites every title with the current lexicon string, so all referenced text fields
        /// must be assigned.
        /// </summary>
        protected override void UpdateLocalization()
        {
            _homeButtonTitle.text = Lexicon.Get(LexiconTags.B_HOME);
            _heroButtonTitle.text = Lexicon.Get(LexiconTags.B_HERO);
            _campaingnButtonTitle.text = Lexicon.Get(LexiconTags.B_CAMPAIGN);
            _questButtonTitle.text = Lexicon.Get(LexiconTags.B_QUEST);
            _shopButtonTitle.text = Lexicon.Get(LexiconTags.T_SHOP);
            _moreButtonTitle.text = Lexicon.Get(LexiconTags.B_MORE);
            _optionsTitle.text = Lexicon.Get(LexiconTags.B_SETTINGS);
            _mailboxTitle.text = Lexicon.Get(LexiconTags.B_MAILBOX);
            _dailyBonusTitle.text = Lexicon.Get(LexiconTags.B_DAILYBONUS);
            _rankingsPopupTitle.text = Lexicon.Get(LexiconTags.B_RANKINGS);
            _secretCodesTitle.text = Lexicon.Get(LexiconTags.T_PLACE_SECRET_CODE);
            _communityTitle.text = Lexicon.Get(LexiconTags.T_COMMUNITY_POPUP_HEADER);
            _supportTitle.text = Lexicon.Get(LexiconTags.T_SUPPORT);
        }

        #region Badges
        /// <summary>
        /// Shows or hides the badge anchors as a group: all hidden while the initial tutorial runs,
        /// all shown otherwise. The second mail, support and earn gems anchors are not included.
        /// </summary>
        private void SetupBadges()
        {
            // A missing tutorial manager counts the same as an active initial tutorial, so badges
            // stay hidden.
            if (QLTutorialManager.Instance == null || QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
            {
                _heroBadgeCounterParent.gameObject.Deactivate();
                _questsDoneBadgeParent.gameObject.Deactivate();
                _shopBadgeParent.gameObject.Deactivate();
                _moreCountBadgeParent.gameObject.Deactivate();
                _moreDoneBadgeParent.gameObject.Deactivate();
                _mailBadgeParent.gameObject.Deactivate();
                _secretCodeBadgeParent.gameObject.Deactivate();
                _homeBadgeParent.gameObject.Deactivate();
            }
            else
            {
                _heroBadgeCounterParent.gameObject.Activate();
                _questsDoneBadgeParent.gameObject.Activate();
                _shopBadgeParent.gameObject.Activate();
                _moreCountBadgeParent.gameObject.Activate();
                _moreDoneBadgeParent.gameObject.Activate();
                _mailBadgeParent.gameObject.Activate();
                _secretCodeBadgeParent.gameObject.Activate();
                _homeBadgeParent.gameObject.Activate();
            }
        }

        /// <summary>
        /// Read on enable and again on HeroStatsChanged or ItemUpgradeStatus events.
        /// </summary>
        private void SetupGearUpgradeSign()
        {
            _gearUpgradeSign.enabled = GameMaster.Hero.Gear.CanAnyGearBeUpgraded();
        }
        /// <summary>
        /// Builds each badge once. The earn gems flag decides the more-menu set: with it, the count
        /// badge also carries the Done state and a separate earn gems badge is made; without it,
        /// the Done state lives on its own badge on _moreDoneBadgeParent.
        /// </summary>
        private void CreateBadges()
        {
            CreateHeroBadge();
            CreateQuestsDoneBadge();
            // These three shop badges share one anchor and one event set, each with a different
            // delegate (exclamation, counter, done).
            CreatePremiumShopsExclamationBadge();
            CreatePremiumShopsCountBadge();
            CreatePremiumShopsDoneBadge();
            if (GameMaster.Flags.EarnGemsBadge)
            {
                CreateMoreCountBadgeWithEarnGems();
            }
            else
            {
                CreateMoreCountBadgeWithoutEarnGems();
                CreateMoreDoneBadge();
            }

            CreateMailBadge();
            CreateSecondMailBadgeIfExists();
            CreateSecretCodeBadge();
            CreateChatBadges();
            CreateSupportBadge();
        }

        /// <summary>
        /// Counter of new hero items plus an exclamation mark, updated on inventory, stat,
        /// collection and part inventory events.
        /// </summary>
        private void CreateHeroBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _heroBadgeCounterParent,
                Events = new HashSet<GameEventType>
                             {
                                 GameEventType.HeroInventoryChanged,
                                 GameEventType.RefreshNewItemsBadge,
                                 GameEventType.HeroStatsChanged,
                                 GameEventType.RefreshCollectionBadges,
                                 GameEventType.RefreshPartInventoryBadge,
                                 GameEventType.HeroPanelInventoryViewed
                             },
                CounterDelegate = BadgeActions.HeroNewItemsCountDelegate,
                ExclemationDelegate = BadgeActions.HeroExclamationMarkDelegate
            });
        }

        /// <summary>
        /// Quest badge combining a new count, a reward-ready Done mark and a quest event
        /// exclamation mark.
        /// </summary>
        private void CreateQuestsDoneBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _questsDoneBadgeParent,
                                        Events = new HashSet<GameEventType>
							                         {
								                         GameEventType.NewAchievementQuests,
								                         GameEventType.NewDailyPoints,
								                         GameEventType.HeroStatsChanged,
								                         GameEventType.HeroInventoryChanged,
								                         GameEventType.QuestViewed,
								                         GameEventType.QuestEventSeen
							                         },
                                        CounterDelegate = BadgeActions.QuestsNewCountBottomMenu,
                                        DoneDelegate = BadgeActions.IsAnyQuestRewardAvailable,
                                        ExclemationDelegate = BadgeActions.QuestEventsExclamationDelegate
                                    });
        }

        /// <summary>
        /// Exclamation-only badge for the shop button.
        /// </summary>
        private void CreatePremiumShopsExclamationBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _shopBadgeParent,
                                        Events = BadgeActions.PremiumShopEvents(),
                                        ExclemationDelegate = BadgeActions.PremiumShopExclamationMarkBottmMenu
                                    });
        }

        /// <summary>
        /// Counter-only shop badge fed by the number of free chests.
        /// </summary>
        private void CreatePremiumShopsCountBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _shopBadgeParent,
                                        Events = BadgeActions.PremiumShopEvents(),
                                        CounterDelegate = BadgeActions.FreeChestsCount
                                    });
        }

        /// <summary>
        /// Done-only shop badge driven by the ChestsDone check.
        /// </summary>
        private void CreatePremiumShopsDoneBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _shopBadgeParent,
                                        Events = BadgeActions.PremiumShopEvents(),
                                        DoneDelegate = BadgeActions.ChestsDone
                                    });
        }

        /// <summary>
        /// Used when the earn gems flag is on; the more button's badge also listens to
        /// NewAchievementQuests because it carries the BottomMenuMore Done state.
        /// </summary>
        private void CreateMoreCountBadgeWithEarnGems()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _moreCountBadgeParent,
                                        Events = new HashSet<GameEventType>
							                         {
								                         GameEventType.HeroStatsChanged,
								                         GameEventType.RefreshUnreadMailsBadge,
								                         GameEventType.HelpshiftUnreadMessagesCountChanged,
														 GameEventType.NewAchievementQuests
							                         },
                                        CounterDelegate = BadgeActions.CountMoreMenuBottom,
                                        ExclemationDelegate = BadgeActions.BottomMenuExclamationMark,
                                        DoneDelegate = BadgeActions.BottomMenuMore
                                    });
            // The earn gems anchor is optional, so its Done badge is created only when it is
            // assigned.
            if (_earnGemsBadgeParent != null)
            {
                QLBadge.CreateBadge(new QLBadge.Config
                {
                    Parent = _earnGemsBadgeParent,
                    Events = new HashSet<GameEventType>
							{
								GameEventType.HeroStatsChanged,
								GameEventType.NewAchievementQuests
							},
                    DoneDelegate = BadgeActions.BottomMenuEarnGemsDone
                });
            }
        }

        /// <summary>
        /// Used when the earn gems flag is off: counter and exclamation only, with the Done state
        /// handled by CreateMoreDoneBadge.
        /// </summary>
        private void CreateMoreCountBadgeWithoutEarnGems()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _moreCountBadgeParent,
                                        Events = new HashSet<GameEventType>
							                         {
								                         GameEventType.HeroStatsChanged,
								                         GameEventType.RefreshUnreadMailsBadge,
								                         GameEventType.HelpshiftUnreadMessagesCountChanged
							                         },
                                        CounterDelegate = BadgeActions.CountMoreMenuBottom,
                                        ExclemationDelegate = BadgeActions.BottomMenuExclamationMark
                                    });
        }

        /// <summary>
        /// Separate Done badge for the more button, created only in the no-earn-gems layout.
        /// </summary>
        private void CreateMoreDoneBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _moreDoneBadgeParent,
                                        Events = new HashSet<GameEventType>
							                         {
								                         GameEventType.HeroStatsChanged,
														 GameEventType.NewAchievementQuests
							                         },
                                        DoneDelegate = BadgeActions.BottomMenuMore
                                    });
        }



        /// <summary>
        /// Unread mail counter; OnEnable fires RefreshUnreadMailsBadge so it is updated each time
        /// the bar is enabled.
        /// </summary>
        private void CreateMailBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _mailBadgeParent,
                                        Events = new HashSet<GameEventType>
							                         {
								                         GameEventType.HeroStatsChanged,
								                         GameEventType.RefreshUnreadMailsBadge
							                         },
                                        CounterDelegate = BadgeActions.NewMailMessagesCountMenuMore
                                    });
        }

        /// <summary>
        /// Same mail counter on the optional second anchor.
        /// </summary>
        private void CreateSecondMailBadgeIfExists()
        {
            if (_mailBadgeParent2 != null)
            {

                QLBadge.CreateBadge(new QLBadge.Config
                {
                    Parent = _mailBadgeParent2,
                    Events = new HashSet<GameEventType>
							 {
								 GameEventType.HeroStatsChanged,
								 GameEventType.RefreshUnreadMailsBadge
							 },
                    CounterDelegate = BadgeActions.NewMailMessagesCountMenuMore
                });
            }
        }

        /// <summary>
        /// Done badge that appears while any secret code reward is ready.
        /// </summary>
        private void CreateSecretCodeBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _secretCodeBadgeParent,
                                        Events = BadgeActions.SecretCodeEvents(),
                                        DoneDelegate = BadgeActions.IsAnySecretRewardReady
                                    });
        }

        private void CreateChatBadges()
        {
            if (_chat == null) // Make sure chat is available
            {
                GLog.Info("Chat is null, cannot create badges");
            }
            else
            {
                // The home button gets a Done badge for unseen private messages, and the minimized
                // chat gets a counter of private messages.
                CreateChatBadge(_homeBadgeParent);
                CreateCountedChatBadge(_chatMinimized.GetChatBadge());
            }
        }

        /// <summary>
        /// The Done delegate captures _chat, so it is only called when chat was resolved; it is
        /// true when at least one private message is unseen.
        /// </summary>
        private void CreateChatBadge(Transform anchor)
        {
            QLBadge.CreateChatBadge(new QLBadge.Config
                                        {
                                            Parent = anchor,
                                            Events = new HashSet<GameEventType> { GameEventType.ChatMessagesUpdated, GameEventType.ChatMessagesRead },
                                            DoneDelegate = () => _chat.GetUnseenPrivateMessagesCount() > 0
                                        });
        }

        /// <summary>
        /// Static because it uses only BadgeActions, unlike CreateChatBadge which needs the _chat
        /// instance.
        /// </summary>
        static void CreateCountedChatBadge(Transform anchor)
        {
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = anchor,
                Events = new HashSet<GameEventType> { GameEventType.ChatMessagesUpdated, GameEventType.ChatMessagesRead },
                CounterDelegate = BadgeActions.PrivateChatCount
            });
        }

        /// <summary>
        /// Exclamation badge driven by the Helpshift unread messages count event.
        /// </summary>
        private void CreateSupportBadge()
        {
            QLBadge.CreateBadge(new QLBadge.Config
                                    {
                                        Parent = _supportBadgeParent,
                                        Events = new HashSet<GameEventType> { GameEventType.HelpshiftUnreadMessagesCountChanged },
                                        ExclemationDelegate = BadgeActions.AreSupportUnreadMessagesAvailable
                                    });
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Moves the highlight, e.g. Quests to PremiumShops: slot 3 background and blink off, slot
        /// 4 on, button 3 interactable again, current slot becomes 4. An unmapped screen gives -1,
        /// so no slot lights up and the current slot becomes -1.
        /// </summary>
        void ActiveteButton(SceneSwitcher.GameplayScreen screen)
        {
            _moreMenu.HideMenu();

            var newScreenIndex = ScreenToIndex(screen);
            SetButtonBlinkAndBackground(_currentScreenIndex, false);
            SetButtonBlinkAndBackground(newScreenIndex, true);
            SetButtonInteractable(_currentScreenIndex, true);
            _currentScreenIndex = newScreenIndex;
        }

        /// <summary>
        /// Bounds and null checks make -1 and slots beyond the list length do nothing.
        /// </summary>
        void SetButtonInteractable(int screenIndex, bool active)
        {
            if (screenIndex >= 0 && screenIndex < _buttons.Count
                                 && _buttons[screenIndex] != null)
            {
                _buttons[screenIndex].interactable = active;
            }
        }
        /// <summary>
        /// Background and blink list are checked separately, so either list may be shorter than the
        /// other.
        /// </summary>
        void SetButtonBlinkAndBackground(int screenIndex, bool active)
        {
            if (screenIndex >= 0 && screenIndex < _buttonBackgrounds.Count
                                 && _buttonBackgrounds[screenIndex] != null)
            {
                _buttonBackgrounds[screenIndex].SetActive(active);
            }
            if (screenIndex >= 0 && screenIndex < _blinkAndBumpObjects.Count
                                 && _blinkAndBumpObjects[screenIndex] != null)
            {
                _blinkAndBumpObjects[screenIndex].BlinkAndBumpAction(active);
            }
        }

        /// <summary>
        /// Returns -1 for screens without a bar slot, such as SecretCode.
        /// </summary>
        int ScreenToIndex(SceneSwitcher.GameplayScreen screen)
        {
            int index;
            return _screenIndex.TryGetValue(screen, out index) ? index : -1;
        }
        #endregion

        #region Buttons Methods

        /// <summary>
        /// Closes the battle stage and chat popups so they do not stay open over the screen being
        /// opened.
        /// </summary>
        static void HidePopups()
        {
            PopupManager.Instance.HidePopup(PopupType.BattleStageInfo);
            PopupManager.Instance.HidePopup(PopupType.BattleStages);
            PopupManager.Instance.HidePopup(PopupType.ChatPrivate);
            PopupManager.Instance.HidePopup(PopupType.Chat);
        }

        /// <summary>
        /// Closes popups, then shows the explore screen.
        /// </summary>
        public void GoToHome()
        {
            HidePopups();
            GameMaster.Switcher.ShowExploreScreen();
        }

        /// <summary>
        /// The profiler flow starts before the switch so the measurement covers opening the hero
        /// screen.
        /// </summary>
        public void GoToHero()
        {
            HidePopups();
            Flows.GetHeroOpeningProfiler().Start();
            GameMaster.Switcher.ShowHeroScreen();
        }

        /// <summary>
        /// Closes popups, then shows the quests screen.
        /// </summary>
        public void GoToQuests()
        {
            HidePopups();
            GameMaster.Switcher.ShowQuestsScreen();
        }

        /// <summary>
        /// Always opens the shop on the special offers tab.
        /// </summary>
        public void GoToShop()
        {
            HidePopups();
            GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.SpecialOffers, true);
        }

        /// <summary>
        /// Closes popups, then shows the battle map.
        /// </summary>
        public void GoToCampaign()
        {
            HidePopups();
            GameMaster.Switcher.ShowBattleMap();
        }

        /// <summary>
        /// Highlights slot 5 without changing _currentScreenIndex, then opens or closes the more
        /// menu.
        /// </summary>
        public void GoToMore()
        {
            HidePopups();
            SetButtonBlinkAndBackground(ScreenToIndex(SceneSwitcher.GameplayScreen.Options), true);
            _moreMenu.ToggleMenu();
        }

        /// <summary>
        /// Returns early when the settings popup is already visible, so it is not shown a second
        /// time.
        /// </summary>
        public void ShowOptions()
        {
            _moreMenu.HideMenu();
            if (PopupManager.Instance.IsPopupVisible(PopupType.SetttingsPopup))
            {
                return;
            }
            PopupManager.Instance.ShowPopup(PopupType.SetttingsPopup);
        }

        /// <summary>
        /// Each more-menu action below first hides the menu and then opens its target screen or
        /// popup.
        /// </summary>
        public void ShowMailbox()
        {
            _moreMenu.HideMenu();
            GameMaster.Switcher.ShowMailboxScreen();
        }

        public void ShowDailyBonus()
        {
            _moreMenu.HideMenu();
            PopupManager.Instance.ShowPopup(PopupType.DailyBonus, true);
        }

        public void ShowRankingsPopup()
        {
            _moreMenu.HideMenu();
            GameMaster.Switcher.ShowHallOfFameScreen();
        }

        public void ShowCommunityPopup()
        {
            _moreMenu.HideMenu();
            PopupManager.Instance.ShowPopup(PopupType.Community);
        }

        public void ShowForgeCraft()
        {
            _moreMenu.HideMenu();
            GameMaster.Switcher.GoToPlace(Place.ForgeMerge);
        }

        public void ShowEarnGemsPopup()
        {
            _moreMenu.HideMenu();
            PopupManager.Instance.ShowPopup(PopupType.EarnGems);
        }

        /// <summary>
        /// Opens the Helpshift FAQ and, unlike the other more-menu actions, leaves the more menu
        /// open.
        /// </summary>
        public void ContactSupport()
        {
            QLHelpshift.Instance.ShowFAQ();
        }

        public void ShowSecretCodePanel()
        {
            _moreMenu.HideMenu();
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SecretCode);
        }
		
        public void ShowJungleSpinPanel()
        {
            _moreMenu.HideMenu();
            PopupManager.Instance.ShowPopup(PopupType.JungleSpin);
        }

        /// <summary>
        /// Uses Unity's Social API: with no active platform it only logs. An authenticated user
        /// sees the UI at once and the achievements module is told about the login; otherwise
        /// authentication is forced and the UI opens only if it succeeds.
        /// </summary>
        public void ShowAchievements()
        {
            _moreMenu.HideMenu();

            if (Social.Active == null)
            {
                GLog.Warning("Could not show achievements UI: There is no active social platform");
                return;
            }

            if (Social.localUser.authenticated)
            {
                GLog.Info("User already authenticated - showing achievements UI");
                Social.ShowAchievementsUI();
                QLAchievements.Instance.OnPlayerLoggedIn();
            }
            else
            {
                GLog.Info("User not authenticated - forcing authentication and then showing achievements UI");
                SocialLogin.Check(true, (success) =>
                {
                    if (success)
                    {
                        GLog.Info("Showing achievements UI after successfull authentication");
                        Social.ShowAchievementsUI();
                    }
                    else
                    {
                        GLog.Info("Not showing achievements ui - social logic failed");
                    }
                });
            }
        }

        /// <summary>
        /// Returns the canvas's current order, which matches the initial one until a SetDepth job
        /// has run with another value.
        /// </summary>
        public int GetInitialDepth()
        {
            return _mainPanelCanvas.sortingOrder;
        }
        #endregion

        #region Reposition Functions
        /// <summary>
        /// Fits bar icons left to right, e.g. canvas width 1000 and widths 300 each: remaining 700,
        /// 400, 100 then -200, so the fourth icon is hidden and its more-menu copy shown. Runs only
        /// once because of the static flag.
        /// </summary>
        private void SetupBottomMenuIcons()
        {
            if (_wasPreparedAlready)
            {
                return;
            }
            _wasPreparedAlready = true;

            var remainingSpace = CanvasRootBehaviour.RectTransform.rect.width;
            for (int i = 0, iMax = _bottomMenuElements.Count; i < iMax; i++)
            {
                var menuElement = _bottomMenuElements[i];
                // Width is subtracted even for elements without a fallback, so they use up space
                // but are never toggled.
                remainingSpace -= menuElement.RectToCheckIfFitInScreen.preferredWidth;
                    
                if (menuElement.RectToEnableIfNotFits == null)
                {
                    continue;
                }

                // A fitting icon is shown in the bar and its more-menu copy is recorded as
                // disabled in both static sets.
                if (remainingSpace >= 0f)
                {
                    menuElement.RectToCheckIfFitInScreen.gameObject.Activate();
                    menuElement.RectToEnableIfNotFits.gameObject.Deactivate();
                    if (menuElement.Textfield != null)
                    {
                        menuElement.Textfield.gameObject.Activate();
                    }
                    _disabledMoreMenuButtons.Add(menuElement.RectToEnableIfNotFits.transform);
                    _notActiveMenuMoreElements.Add(menuElement.ElementType);
                }
                else
                {
                    // An overflowing icon and its text are hidden and the more-menu copy is
                    // activated instead.
                    menuElement.RectToCheckIfFitInScreen.gameObject.Deactivate();
                    menuElement.RectToEnableIfNotFits.gameObject.Activate();
                    if (menuElement.Textfield != null)
                    {
                        menuElement.Textfield.gameObject.Deactivate();
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Static Methods

        /// <summary>
        /// A null button is reported as disabled.
        /// </summary>
        public static bool IsButtonDisabledInMenuMore(Transform button)
        {
            return button == null || _disabledMoreMenuButtons.Contains(button);
        }

        /// <summary>
        /// True only for element types whose bar icon fitted on screen during SetupBottomMenuIcons.
        /// </summary>
        public static bool IsButtonDisabledInMenuMore(MainMenuElement button)
        {
            return _notActiveMenuMoreElements.Contains(button);
        }
        #endregion

        #region Helper Classes
        /// <summary>
        /// Inspector-configured entry pairing a bar icon with its more-menu fallback.
        /// </summary>
        [Serializable]
        private class BottomMenuElement : IComparable
        {
            [Header("Higher is more important")]
            public int Priority;
            public MainMenuElement ElementType;
            /// <summary>
            /// Its preferredWidth is what the layout pass subtracts from the canvas width.
            /// </summary>
            public LayoutElement RectToCheckIfFitInScreen;
            /// <summary>
            /// More-menu copy shown when the bar icon does not fit; null means the element is never
            /// toggled.
            /// </summary>
            public RectTransform RectToEnableIfNotFits;
            /// <summary>
            /// Optional label toggled along with the bar icon.
            /// </summary>
            public TMPro.TextMeshProUGUI Textfield;

            /// <summary>
            /// Orders by descending priority: this at 2 against another at 5 gives 5.CompareTo(2) =
            /// 1, so this sorts after it; a null or other object also puts this after.
            /// </summary>
            public int CompareTo(object obj)
            {
                var station = obj as BottomMenuElement;
                return station == null ? 1 : station.Priority.CompareTo(Priority);
            }
        }
        #endregion
    }
}
