/*
 * Drives the world map screen: its location buttons and their badges, the journey ship, the news
 * and spin buttons, a pair of banners for the winning guild, and a chain of popups shown when the
 * screen opens. Awake subscribes to game events and builds the badges and buttons once. OnEnable
 * refreshes the changing parts each time the panel appears, and OnGameEvent refreshes the ship,
 * spin button, banners or quest notification as matching events arrive. The guild banners load
 * asynchronously: a guild lookup sets up both banner avatars, each avatar reports when its sprite
 * has loaded, and the group fades in only after both have done so. The public Enter and Show
 * methods hand over to the scene switcher or the popup manager.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLWorldPanelBehaviour : GenericPanel, IWorld
    {
        // Maximum time frame to find possible news in in seconds
        private const double MAXIMUM_NEWS_INFO_DAY_OFFSET_IN_SECONDS = 2 * 24 * 60 * 60; // Two days

        public enum Location
        {
            World,
            Quest,
            Journey,
            City
        }

        public QLWorldPanelBehaviour.Location CurrentLocation
        {
            get
            {
                return _currentLocation;
            }
        }


        [SerializeField]
        private QLLocationPanelButton _buttonCity;

        [SerializeField]
        private QLLocationPanelButton _buttonEvents;

        [SerializeField]
        private QLLocationPanelButton _buttonTower;

        [SerializeField]
        private QLLocationPanelButton _buttonArena;

        [SerializeField]
        private QLLocationPanelButton _buttonRaid;

        [SerializeField]
        private QLWorldPanelButtonBehaviour _buttonDocks;

        [SerializeField]
        private Transform _shipContainer;

        [SerializeField]
        private TextMeshProUGUI[] _labelsComingSoon;

        [SerializeField]
        private Animator _shipAnimator;

        [SerializeField]
        private Transform _buttonNews;

        [SerializeField]
        private Transform _buttonNewsBadgeTransform;

        [SerializeField]
        private GameObject _spinButton;

        [SerializeField]
        private GameObject _itemsIndexIcon;


        [Header("Winning guild banners")]

        [SerializeField]
        private CanvasGroup _cgGuildBannersCanvasGroup;

        [SerializeField]
        private Transform _tGuildBanners;

        [SerializeField]
        private Transform _tLeftGuildBanner;

        [SerializeField]
        private Transform _tRightGuildBanner;

        /// <summary>
        /// The banner avatars are created on the first setup and reused afterward.
        /// </summary>
        private QLGuildBannerAvatarBehaviour _leftGuildBanner;
        private QLGuildBannerAvatarBehaviour _rightGuildBanner;
        private TweenBase _bannerGroupFadeTween;
        /// <summary>
        /// Counts the sprite-loaded callbacks for the current setup; the fade starts when the count
        /// reaches 2.
        /// </summary>
        private int _bannersSetuped;
        /// <summary>
        /// Set once both sprites have loaded. This class only ever sets it to true, so every later
        /// SetupGuildBanner call returns early.
        /// </summary>
        private bool _bannersReady;

        private QLWorldPanelBehaviour.Location _currentLocation;

        protected override void Awake()
        {
            ListenToEvents(new GameEventType[]
			{
				GameEventType.HeroStatsChanged,
				GameEventType.LocalizationChanged,
				GameEventType.AdsRewardedVideoSuccess,
				GameEventType.BattleEventWinningGuildChange
			});

            base.Awake();
            CreateBadges();
            SetupJourneyButton();
            SetupNewsButton();
            SetupItemsIndexIcon();

            // In battery-saving mode the animators are switched off one frame later. The job first
            // checks whether this object was destroyed in the meantime, which Unity's overloaded
            // == reports as null.
            if(GameMaster.Optimization.IsBatterySavingEnabled)
            {
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                {
                    if(this == null)
                    {
                        return;
                    }

                    TurnOffAnimations();
                }, this));
            }
		}

        public override BatterySavingMode GetBatterySavingMode() => BatterySavingMode.High;

        private void TurnOffAnimations()
        {
            GameObject gameView = GameMaster.Switcher.GetGameView(SceneSwitcher.GameplayScreen.World);

            if(gameView == null)
            {
                GLog.Warning("Could not collect working animations: game view is null");
                return;
            }

            // Passing true includes animators on inactive objects, so animators on objects
            // activated later stay disabled too.
            Animator[] animatorsInChildren = gameView.GetComponentsInChildren<Animator>(true).ToArray();

            foreach (Animator animator in animatorsInChildren)
            {
                animator.enabled = false;
            }
        }

        private void SetupItemsIndexIcon()
        {
            if(_itemsIndexIcon == null)
            {
                return;
            }

            _itemsIndexIcon.SetActive(true);
        }

        protected override void UpdateLocalization()
        {
            if (_labelsComingSoon != null)
            {
                foreach (TextMeshProUGUI text in _labelsComingSoon)
                {
                    // Every coming-soon label gets the same localized text.
                    text.text = Lexicon.Get(LexiconTags.I_COMING_SOON);
                }
            }

            base.UpdateLocalization();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                // The default branch also catches LocalizationChanged, which does nothing here
                // beyond reaching base; only HeroStatsChanged refreshes the ship and the quest
                // notification.
                default:
                    {
                        if (gameEvent.Type == GameEventType.HeroStatsChanged)
                        {
                            SetupJourneyShip();
                            ShowQuestEventNotification();
                        }
                        break;
                    }
                case GameEventType.AdsRewardedVideoSuccess:
                    SetupSpinButton();
                    break;

                case GameEventType.BattleEventWinningGuildChange:
                    SetupGuildBanner();
                    break;

                // HeroInventoryChanged is not among the events subscribed in Awake.
                case GameEventType.HeroInventoryChanged:
                    ShowQuestEventNotification();
                    break;

            }

            // Base handling runs after the panel's own refresh in every case.
            base.OnGameEvent(gameEvent);
        }

		private void CreateBadges()
		{
            // Both city badges share one event set. One shows counter and exclamation marks under
            // the new-badge parent, and the other shows a done mark under its own parent.
            HashSet<GameEventType> cityEvents = BadgeActions.CityEvents();

            QLBadge.CreateBadge(
                new QLBadge.Config
                {
                    Parent = _buttonCity.BadgeNewParent,
                    Events = cityEvents,
                    CounterDelegate = BadgeActions.CityCounter,
                    ExclemationDelegate = BadgeActions.CityExclamation
                });

            QLBadge.CreateBadge(
                new QLBadge.Config
                {
                    Parent = _buttonCity.BadgeDoneParent,
                    Events = cityEvents,
                    DoneDelegate = BadgeActions.CityDone
                });

            QLBadge.CreateBadge(
                new QLBadge.Config
                {
                    Parent = _buttonArena.BadgeNewParent,
                    Events = new HashSet<GameEventType>
                    {
                        GameEventType.HeroStatsChanged,
                        GameEventType.NewPvpPromotionLeagueInfo
                    },
                    ExclemationDelegate = BadgeActions.ArenaExclamation
                });

            QLBadge.CreateBadge(
                new QLBadge.Config
                {
                    Parent = _buttonTower.BadgeNewParent,
                    Events = new HashSet<GameEventType>
                    {
                        GameEventType.HeroStatsChanged,
                        GameEventType.EventBattleLocationStarted,
                        GameEventType.EventBattleLocationEnded,
                        GameEventType.HeroInventoryChanged,
                        GameEventType.BattleEventMilestonesBadgeRefresh
                    },
                    ExclemationDelegate = BadgeActions.BattleEventExclamationBadgeDelegate,
                    DoneDelegate = BadgeActions.BattleEventDoneDelegate
                });
        }

        private void SetupJourneyButton()
        {
            // The docks button gets the journey-mission timer type, which
            // QLWorldPanelButtonBehaviour.Update uses to show a countdown while that timer runs.
            _buttonDocks.SetButton(Lexicon.Get(LexiconTags.T_DOCKS_NAME), TimerType.JourneyMission, null);
            QLBadge.CreateBadge(
                new QLBadge.Config
                {
                    Parent = _buttonDocks.BadgeNewParent,
                    Events = BadgeActions.JourneyEvents(),
                    CounterDelegate = BadgeActions.JourneyCounter,
                    InactiveCounterDelegate = BadgeActions.JourneyInactiveCounter
                });

            QLBadge.CreateBadge(
                new QLBadge.Config
                {
                    Parent = _buttonDocks.BadgeDoneParent,
                    Events = BadgeActions.JourneyEvents(),
                    DoneDelegate = BadgeActions.JourneyDone
                });

            // Badges for PVP events
            QLBadge.CreateBadge(
                 new QLBadge.Config
                 {
                     Parent = _buttonEvents.BadgeNewParent,
                     Events = BadgeActions.GameEventsForRefreshingEventBadges(),
                     DoneDelegate = BadgeActions.WorldPanelEventBadge
                 });

            // The events button stacks three badges on the same refresh events. The done and
            // counter badges both sit under BadgeNewParent, and a highlighted new-text badge sits
            // under BadgeNewTextParent.
            QLBadge.CreateBadge(
                 new QLBadge.Config
                 {
                     Parent = _buttonEvents.BadgeNewParent,
                     Events = BadgeActions.GameEventsForRefreshingEventBadges(),
                     CounterDelegate = BadgeActions.WorldPanelEventCounterBadge
                 });

            QLBadge.CreateBadge(
                 new QLBadge.Config
                 {
                     Parent = _buttonEvents.BadgeNewTextParent,
                     Events = BadgeActions.GameEventsForRefreshingEventBadges(),
                     NewTextDelegate = BadgeActions.IsAnyNewEventAvailable,
                     NewTextHighlight = true
                 });
        }

        private void SetupJourneyShip()
        {
            // The ship's animator runs at 0.7 speed, and the ship is shown only while the hero is
            // not on a journey.
            _shipAnimator.speed = 0.7f;

            _shipContainer.gameObject.SetActive(!GameMaster.World.JourneyMissions.IsOnJourney());
        }

        private void SetupNewsButton()
        {
            // Both transforms are optional; if either is missing, the news button is left
            // untouched and no badge is created.
            if (_buttonNews == null || _buttonNewsBadgeTransform == null)
                return;

            _buttonNews.gameObject.SetActive(GameplaySettings.NewsAvailable);

            QLBadge.CreateBadge(
                new QLBadge.Config
                {
                    Parent = _buttonNewsBadgeTransform,
                    Events = BadgeActions.NewsBadgeActions(),
                    CounterDelegate = BadgeActions.NewsCounter,
                    NewTextDelegate = BadgeActions.NewsNewBadge,
                    NewTextHighlight = true
                });
        }

        private void SetupGuildBanner()
        {
            // With the winner flag off, the banner group is hidden and nothing is loaded.
            if (!GameMaster.Flags.WorldPanelGuildRankingWinnerFlags)
            {
                if (_tGuildBanners != null)
                    _tGuildBanners.gameObject.Deactivate();

                return;
            }

            if (_tLeftGuildBanner == null || _tRightGuildBanner == null)
                return;

            if (_bannersReady)
                return;

            int guildId = GameMaster.World.BattleEvent.EventGuildRankingWinnerID;

            // Guild ids below 1 leave the banners as they are and load nothing.
            if (guildId < 1)
                return;

            if (_leftGuildBanner == null)
            {
                _leftGuildBanner = ResourceLoader.CreateBannerAvatar(_tLeftGuildBanner);
                _rightGuildBanner = ResourceLoader.CreateBannerAvatar(_tRightGuildBanner);
            }

            // Reset before the lookup so the count covers only this setup's two sprite callbacks.
            _bannersSetuped = 0;

            GLog.Info("trying to load winning guild " + guildId);

            Di.Resolve<Guilds>().GetGuild(guildId, guild =>
            {
                // Both avatars are set up from the same guild and report back to
                // AnimateGuildBanner. A null guild, or one without banner templates, hides the
                // group instead.
                if (guild != null && guild.BannerTemplateIDs.Count > 0)
                {
                    _leftGuildBanner.Setup(guild, useSmallBanner: true, onSpriteLoaded: AnimateGuildBanner);
                    _rightGuildBanner.Setup(guild, useSmallBanner: true, onSpriteLoaded: AnimateGuildBanner);
                }
                else if (_tGuildBanners != null)
                {
                    _tGuildBanners.gameObject.Deactivate();
                }
            });
        }

        private void AnimateGuildBanner(RawImage image)
        {
            if (_cgGuildBannersCanvasGroup == null)
                return;

            // The counter only advances when the canvas group exists, so without one the banners
            // never become ready.
            _bannersSetuped++;

            // Example: the first sprite callback leaves the count at 1 and returns; the second
            // brings it to 2 and starts the fade.
            if (_bannersSetuped < 2)
                return;

            _bannersReady = true;

            // Any earlier fade is stopped and removed so it is not left running alongside the new
            // one.
            if (_bannerGroupFadeTween != null)
            {
                _bannerGroupFadeTween.Stop();
                TweensManager.RemoveAnimation(_bannerGroupFadeTween);
                _bannerGroupFadeTween = null;
            }

            // Fades the group from fully transparent to opaque over one second with an ease-out
            // curve.
            _bannerGroupFadeTween = new TweenCanvasGroupAlpha(_cgGuildBannersCanvasGroup,
                                                              0.0f,
                                                              1.0f)
            {
                Delay = 0.0f,
                Time = 1.0f,
                Easing = TweenEasing.CreateSimple(EasingType.EaseOut, 1f),
                Creator = this
            };

            _bannerGroupFadeTween.Play();
        }



        protected override void OnEnable()
        {
            // Sends a menu transparency of 0.5 while this panel is shown; OnDisable sends 0.7 when
            // leaving.
            GameMaster.Events.Rise(GameEventType.ModifyMenuTransparency, 0.5f);
            base.OnEnable();
            SetupJourneyShip();
            CheckForAdditionalPopups();
            SetupSpinButton();
            // The raid button is forced out of its coming-soon state on every enable.
            _buttonRaid.OverrideComingSoon(false);          
            SetupItemsIndexIcon();
            SetupTowerButton();

            Di.Resolve<ItemsIndex>().RefreshItems();

            SetupGuildBanner();
            ShowQuestEventNotification();
		}

        private void ShowQuestEventNotification()
        {
            // Each reference in the chain is null-checked before use, and the notification appears
            // only when the hero's mini-event points have changed.
            if (QLInterfaceLoader.BottomMenu != null &&
                GameMaster.World != null && 
                GameMaster.World.MiniEvents != null &&
                GameMaster.World.HeroMiniEvents != null)
            {
                if(GameMaster.World.HeroMiniEvents.HasPointsChanged())
                    QLInterfaceLoader.BottomMenu.ShowQuestEventsNotification();
            }
        }

        private void SetupTowerButton()
        {
            _buttonTower.SetButton(Lexicon.GetByTextTag("T_BATTLE_EVENT"), overrideComingSoon: false);
        }

		protected override void OnDisable()
		{
            // Without the GameMaster instance the method returns early, and base.OnDisable is not
            // run.
            if (!GameMaster.IsInstanceCreated())
            {
                return;
            }

            // The 0.7 transparency is sent only while the component itself is still enabled.
            if (base.enabled)
			{
				GameMaster.Events.Rise(GameEventType.ModifyMenuTransparency, 0.7f);
			}

            if(GameMaster.Flags.WorldPanelGuildRankingWinnerFlags)
            {
                // Ready banners are set straight to full alpha so they are fully visible when the
                // panel returns, since SetupGuildBanner will not run the fade again.
                if(_bannersReady && _cgGuildBannersCanvasGroup != null)
                {
                    _cgGuildBannersCanvasGroup.alpha = 1.0f;
                }
            }

            base.OnDisable();
		}

        public void EnterCity()
        {
            EnterCityAnimated();
        }

        public void EnterCityAnimated()
        {
            GameMaster.Switcher.ShowCityScreen();
        }

        public void EnterWorld()
        {
        }

        public void EnterJourney()
        {
            GameMaster.Switcher.ShowJourneyScreen();
        }

        public void EnterArena()
		{
            GameMaster.Switcher.ShowArena();
		}

        public void EnterEvents ()
        {
            // The static centering target is reset before switching so that a value left by
            // another caller is not reused.
            QLNewEventsPanelBehaviour.SubEventTypeToCenterOn = SubeventType.Unknown;
            GameMaster.Switcher.ShowEventPanel();
        }

        public void EnterRaid()
        {
            GameMaster.Switcher.ShowBossChallenge();
        }

        public void ShowChestShop()
        {
            GameMaster.Switcher.ShowChestShopScreen();
        }
		
        public void ShowItemShop()
		{
            GameMaster.Switcher.ShowItemShopScreen();
		}

        public void ShowAlchemyLab()
		{
        }

		public void ShowBattleMap()
		{
            GameMaster.Switcher.ShowBattleMap();
		}

        public void ShowTower()
        {
            GameMaster.Switcher.ShowBattleEvent();
        }


        private void CheckForAdditionalPopups()
        {
            // Popups are attempted only when the world screen is the current one.
            if(GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.World)
            {
                return;
            }

            // The remaining popups run in order only when the starter-pack step calls back: daily
            // bonus, info news, news carousel, then app review (old or new flow, chosen by flag),
            // then social service info.
            GameMaster.World.HeroWelcomeOffer.TryDisplayStarterPack(() => {

                TryDisplayDailyBonusPopup();

                TryDisplayNews();

                TryDisplayNewsPopup();

                if (!GameMaster.Flags.IsUsingNewRateApp)
                    TryDisplayAppReviewPopup();
                else
                    TryDisplayNewAppReviewPopup();

                SocialLogin.ShowSocialServiceInfo();
            });
        }

        private void TryDisplayNewAppReviewPopup()
        {
            bool showed = CrossRegionSettings.AppReviewPopupShowed.Get();

            // Once the review popup has been seen, the new flow stops here.
            if (showed)
            {
                GLog.Info("Skipping review popup, it was already seen");
                return;
            }

            IAppReview review = GameMaster.World.AppReview;
            if (review.IsAbleToBeDisplayed())
            {               
                PopupManager.Instance.ShowPopup(PopupType.AppReviewV2);
            }

            // The payment status is set to REVIEW_DISPLAYED after the check, whether or not
            // IsAbleToBeDisplayed allowed the popup.
            review.SetPaymentStatus(AppReview.PaymentStatus.REVIEW_DISPLAYED);
        }

        private void TryDisplayDailyBonusPopup()
        {
            // The daily bonus shows only when rewards exist, the next reward is due and the
            // initial tutorial is not running.
            if (GameMaster.World.DailyBonus.RewardsCount() > 0 && GameMaster.Hero.Stats.SecondsToDailyBonusReward() <= 0)
            {
                if (!QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
                {
                    PopupManager.Instance.ShowPopup(PopupType.DailyBonus, false);        
                }
            }
        }

        private void TryDisplayAppReviewPopup()
        {
            int heroLevelNeeded = QLAppReviewPopup.MIN_HERO_LEVEL;

            bool showed = CrossRegionSettings.AppReviewPopupShowed.Get();
            double lastEvent = CrossRegionSettings.AppReviewPopupTimestamp.Get();
            double now = Timer.Timestamp();

            // Skipped if the popup was already seen or the hero is below
            // QLAppReviewPopup.MIN_HERO_LEVEL.
            if (showed || GameMaster.Hero.Stats.Level < heroLevelNeeded)
            {
                return;
            }

            if (Time.realtimeSinceStartup < 300f) // 5 minutes
            {
                return;
            }

            // 10 * 24 * 3600 = 864000 seconds. Because of Math.Abs, a stored timestamp that lies
            // that far ahead of now also passes.
            if (Math.Abs(now - lastEvent) >= 10 * 24 * 3600) // 10 days
            {
                PopupManager.Instance.ShowPopup(PopupType.AppReview);
            }
        }

        private static void TryDisplayNews()
        {
            // Don't show news to new players
            if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
            {
                return;
            }

            double now = Timer.Timestamp();
            // Only news whose show time falls strictly between minTimestampForNews and now is
            // kept; with now at 1,000,000 that window runs from 827,200 to 1,000,000, exclusive at
            // both ends.
            double minTimestampForNews = now - MAXIMUM_NEWS_INFO_DAY_OFFSET_IN_SECONDS;

            List<Info> infos = GameMaster.World.InfoNewses.GetAllInfos();
            List<int> alreadySeenInfoNewsIds = GameplaySettings.InfoNewsSeen.Get();

            List<Info> infoNewsToShow = new List<Info>();


            // The event info popup, when present, goes first and bypasses the seen-id and time
            // checks.
            Info bossSlayerInfo = GameMaster.World.EventNew == null ? null : GameMaster.World.EventNew.GetEventInfoPopup();

            if (bossSlayerInfo != null)
                infoNewsToShow.Add(bossSlayerInfo);

            foreach (Info infoNews in infos.Each())
            {
                if (alreadySeenInfoNewsIds.Contains(infoNews.ID))
                {
                    continue;
                }

                if (infoNews.TimestampToShowIn >= now || infoNews.TimestampToShowIn <= minTimestampForNews)
                {
                    continue;
                }

                infoNewsToShow.Add(infoNews);
            }

            // All qualifying infos go into one InfoNews popup; with none, nothing is shown.
            if (infoNewsToShow.Count > 0)
            {
                PopupManager.Instance.ShowPopup(PopupType.InfoNews, new QLInfoNewsPopup.Config
                    {
                        InfosToShow = infoNewsToShow
                    });
            }
        }

        private static void TryDisplayNewsPopup()
        {
            // Don't show news to new players
            if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
            {
                return;
            }

            if (GameMaster.World.NewsCarousel.ShouldShowPopup)
            {
                PopupManager.Instance.ShowPopup(PopupType.News);
            }
        }

        public void OnClickOpenNewsPanel()
        {
            PopupManager.Instance.ShowPopup(PopupType.News);
        }

        private void SetupSpinButton()
        {
            if(_spinButton == null)
            {
                return;
            }

            // Visibility follows QLWatchAdSpinButtonBehaviour.ShouldBeVisible and is refreshed on
            // enable and after a rewarded ad succeeds.
            _spinButton.gameObject.ChangeActive(QLWatchAdSpinButtonBehaviour.ShouldBeVisible);
        }

        public void OnClickOpenItemsIndex()
        {
            GameMaster.Switcher.ShowItemsIndex();
        }

        public void OnClickGuildBanner()
        {
            // Mirrors SetupGuildBanner's checks: with the flag off or no winner id, the click does
            // nothing. The preview popup opens only for a guild that has banner templates.
            if (!GameMaster.Flags.WorldPanelGuildRankingWinnerFlags)
                return;

            int guildId = GameMaster.World.BattleEvent.EventGuildRankingWinnerID;

            if (guildId < 1)
                return;

            Di.Resolve<Guilds>().GetGuild(guildId, guild =>
            {
                if (guild != null && guild.BannerTemplateIDs.Count > 0)
                {
                    PopupManager.Instance.ShowPopup(PopupType.GuildPreview, guild);
                }
            });
        }
    }
}
