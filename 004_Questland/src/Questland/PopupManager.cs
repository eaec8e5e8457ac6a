/*
 * Shows and hides popup prefabs as a stack, and the last opened entry is the one on top. ShowPopup
 * reuses a cached instance or loads one, then either pushes it onto the stack, queues it by
 * priority, or parks it while another prefab is still loading. HidePopup pops an entry and, once
 * its hide tween ends, destroys it unless it is kept, then calls ShowNextPopup, which prefers
 * queued alerts, then a held level-up, then the priority queue. Stack order sets each popup's
 * sorting depth and where the dimming background, input blocker and menus sit. The shared back
 * button follows the top popup or the screen panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Threading;
using Tornelia.Stone;
using static Questland.SceneSwitcher;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// Callers reach the manager through Instance, which Awake assigns; the stack, queues and cache
    /// below are private and are changed only by the methods of this class.
    /// </summary>
    public class PopupManager : ExtendedMonoBehaviour
    {
        public static PopupManager Instance { get; private set; }

        /// <summary>
        /// Parent under which CreatePopup instantiates every popup.
        /// </summary>
        [SerializeField]
        private Transform _uuiGameScreensParent;
        /// <summary>
        /// Dims the screen behind the popups; AnimateBackground fades its alpha and toggles its
        /// object.
        /// </summary>
        [SerializeField]
        private CanvasGroup _alphaBackground;
        /// <summary>
        /// Its sorting order is kept two below the depth that SetupBackgroundAndBlockerDepth
        /// computes from the top popup.
        /// </summary>
        [SerializeField]
        private Canvas _alphaBackgroundCanvas;

        public float ElasticDuration = 0.4f;
        public AnimationCurve ElasticCurve;

        /// <summary>
        /// Back button shared by all panels and popups; it is set up lazily by the first
        /// ShowBackButton call that gets past its checks, which _backButtonInitialized records.
        /// </summary>
        [SerializeField]
        private BackButtonBehaviour _backButton;
        private bool _backButtonInitialized;

        /// <summary>
        /// A level-up request held back while CanShowLevelUp is false. Only one is kept, so a later
        /// held level-up replaces an earlier one. It is shown from ShowNextPopup, on a screen
        /// change, or just before another popup would open.
        /// </summary>
        private PopupQueueInfo _levelUpPopupInfo;

        /// <summary>
        /// GetPopup appends the asset name to this Resources folder, e.g.
        /// Prefabs/UUI/Popups/UUIAlertPopup.
        /// </summary>
        private const string LOCAL_POPUPS_PATH = "Prefabs/UUI/Popups/";

        /// <summary>
        /// Popups loaded with ResourceLoader.LoadAsync from the local folder; loading them never
        /// sets _isCreatingPopup.
        /// </summary>
        private static readonly Dictionary<PopupType, string> LocalPopupAssets = new Dictionary<PopupType, string> {
            {PopupType.Alert, "UUIAlertPopup"},
            {PopupType.Info, "UUIInfoPopup"},
            {PopupType.DownloadAlert, "UUIDownloadAlertPopup"},
            {PopupType.HeroChoice, "UUIHeroChoicePopup"},
            {PopupType.PrivacyPolicyAccept, "UUIPrivacyPolicyAcceptPopup"}
        };

        /// <summary>
        /// Popups loaded from a sprite sheet named gui_popup_ plus the lower-cased asset name, so
        /// Pet gives gui_popup_uuipetpopup. GlyphUpgrade and GlyphTransmutation share a prefab, as
        /// do PetSkillsHoldPopup and TalentSkillsHoldPopup, but the cache is keyed by type, so each
        /// type gets its own instance.
        /// </summary>
        private static readonly Dictionary<PopupType, string> PopupAssets = new Dictionary<PopupType, string>{
            {PopupType.BattleDefeat, "UUIBattleDefeatPopup"},
            {PopupType.BattleVictory, "UUIBattleVictoryPopup"},
            {PopupType.BattleVictoryAuto, "UUIBattleAutoVictoryPopup"},
            {PopupType.HeroInventory, "UUIHeroInventoryPopup"},
            {PopupType.ItemComaprison, "UUIItemDetailsPopup"},
            {PopupType.MaxInventory, "UUIMaxInventoryPopup"},
            {PopupType.QuestDetails, "UUIQuestDetailsPopup"},
            {PopupType.DailyBonus, "UUIDailyBonusPopup"},
            {PopupType.ItemUpgrade, "UUIItemUpgradePopup"},
            {PopupType.BattleStages, "UUIBattleStagesPopup"},
            {PopupType.BattleStageInfo, "UUIBattleStageInfoPopup"},
            {PopupType.ConfirmationPopup, "UUIConfirmSellPopup"},
            {PopupType.ShopSellFromInventoryPopup, "UUIShopSellFromInventoryPopup"},
            {PopupType.ItemDetailsSmall, "UUIItemDetailsSmallPopup"},
            {PopupType.Glyph, "UUIOrbPopup"},
            {PopupType.GlyphsViewer, "UUIOrbEnhancePopup"},
            {PopupType.ShardMerge, "UUIShardMergePopup"},
            {PopupType.PauseBattle, "UUIBattlePausePopup"},
            {PopupType.ItemCombinedEffects, "UUIItemCombinedEffectsPopup"},
            {PopupType.GlyphSwap, "UUIOrbSelectPopup"},
            {PopupType.MailMessage, "UUIMessagePopup"},
            {PopupType.GlyphUpgrade, "UUIGlyphUpgradePopup"},
            {PopupType.ExtractRecipes, "UUIExtractRecipesPopup"},
            {PopupType.LevelUp, "UUILevelUpPopup"},
            {PopupType.ItemBoost, "UUIBoostPopup"},
            {PopupType.BuyUsableItem, "UUIUsableItemPopup"},
            {PopupType.BuyPackage, "UUIPackageBuyPopup"},
            {PopupType.BuyMoreItems, "UUIBuyMoreItemsPopup"},
            {PopupType.OrbDetails, "UUIOrbDetailsPopup"},
            {PopupType.OrbDock, "UUIOrbDockPopup"},
            {PopupType.EventRanking, "UUIEventRankingPopup"},
            {PopupType.NameingRules, "UUINameingRulesPopup"},
            {PopupType.MonthlyCardBought, "UUIMonthlyCardBoughtPopup"},
            {PopupType.QmarkDescription, "UUIQmarkPopup"},
            {PopupType.StarterPack, "UUIStarterPackPopup"},
            {PopupType.SetttingsPopup, "UUISettingsPopup"},
            {PopupType.ItemUsableDetails, "UUIItemUsableDetailsPopup"},
            {PopupType.GearsPreviewPopup, "UUIGearRewardsPreviewPopup"},
            {PopupType.Community, "UUICommunityPopup"},
            {PopupType.FeatureUnlock, "UUIFeatureUnlockPopup"},
            {PopupType.InfoNews, "UUIInfoNewsPopup"},
            {PopupType.LocationDialoguePopup, "UUILocationDialoguePopup"},
            {PopupType.BattleLogNew, "UUIBattleLogNewPopup"},
            {PopupType.BattleLog, "UUIBattleLogPopup"},
            {PopupType.WatchAds, "UUIWatchAdsPopup"},
            {PopupType.PvpBattleHistory, "UUIPvpBattleHistoryPopup"},
            {PopupType.PvpLeagueRewards, "UUILeagueRankingRewardPopup"},
            {PopupType.Languages, "UUILanguagePopup"},
            {PopupType.CollectionSlotUpgrade, "UUICollectionSlotUpgradePopup"},
            {PopupType.NotEnoughGems, "UUINotEnoughGemsPopup"},
            {PopupType.HeroInventoryWithFilter, "UUIFilteredHeroInventoryPopup"},
            {PopupType.ItemFilterSelectionPopup, "UUIItemFilterSelectonPopup"},
            {PopupType.EnergyPopup, "UUIEnergyPopup"},
            {PopupType.ClaimRewards, "UUIClaimRewardsPopup" },
            {PopupType.PvpLeaguePromotionInfoPopup, "UUILeaguePromotionPopup"},
            {PopupType.AccountManagement, "UUIAccountManagementPopup"},
            {PopupType.ExpandStorage, "UUIExpandStoragePopup"},
            {PopupType.CollectionChooseGear, "UUICollectionChooseGearPopup"},
            {PopupType.JungleSpin, "UUIJungleSpinPopup"},
            {PopupType.News, "UUINewsPopup"},
            {PopupType.CompareItems, "UUICompareItemsPopup"},
            {PopupType.EventRankingNew, "UUINewEventRankingPopup"},
            {PopupType.PassiveToolTip, "UUIPassiveToolTipPopup"},
            {PopupType.RewardsListPopup, "UUINewPossibleRewardsPopup"},
            {PopupType.AppReview, "UUIAppReview"},
            {PopupType.NotEnoughFightPoints, "UUINotEnoughFightPoints"},
            {PopupType.DeviceLinking, "UUIConnectDevicePopup"},
            {PopupType.BossChallengeDamage, "UUIBossChallengeDamagePopup"},
            {PopupType.BossChallengeRank, "UUIBossChallengeRankingPopup"},
            {PopupType.GuildCreate, "UUIGuildCreatePopup"},
            {PopupType.GuildPreview, "UUIGuildPreviewPopup"},
            {PopupType.HeroProfile, "UUIHeroProfilePopup"},
            {PopupType.GuildJoinRequests, "UUIGuildJoinRequestsPopup"},
            {PopupType.GuildRemoveMembers, "UUIGuildRemoveMembersPopup"},
            {PopupType.GuildPromoteMembers, "UUIGuildPromoteMembersPopup"},
            {PopupType.GuildChangeRank, "UUIGuildChangeRankPopup"},
            {PopupType.GuildFlagSelect, "UUIGuildFlagPopup"},
            {PopupType.BannerEditor, "UUIBannerEditorPopup"},
            {PopupType.Chat, "UUIChatPopup"},
            {PopupType.ChatPrivate, "UUIPrivateChatPopup"},
            {PopupType.GuildInfoChat, "UUIGuildInfoChatPopup"},
            {PopupType.EventLocationPopup, "UUIBattleEventLocationPopup"},
            {PopupType.TierRewardsInfo, "UUITierRewardPopup"},
            {PopupType.ChooseGiftPopup, "UUIChooseGiftPopup"},
            {PopupType.SendGiftPopup, "UUISendGiftPopup"},
            {PopupType.Perks, "UUIPerksPopup"},
            {PopupType.GuildStatPopup, "UUIGuildStatPopup"},
            {PopupType.NotEnoughResourcesPopup, "UUINotEnoughResourcesPopup"},
            {PopupType.GameCenterConnectRemindPopup, "UUIConnectAccountRemindPopup"},
            {PopupType.FeaturedItemsPopup, "UUIFeaturedItemsPopup"},
            {PopupType.EventBossPopup, "UUIEventBossPopup"},
            {PopupType.EventBossListPopup, "UUIBattleEventBossesListPopup"},
            {PopupType.EventBossDefeat, "UUIEventBossDefeatPopup"},
            {PopupType.EventBossVictory, "UUIEventBossVictoryPopup"},
            {PopupType.EventGuildBossBattleResultPopup, "UUIEventGuildBossBattleFinishedPopup"},
            {PopupType.GuildRankingReward, "UUIGuildRankingRewardPopup"},
            {PopupType.RewardsListPopupSmall, "UUIPossibleRewardsPopupSmall"},
            {PopupType.MultiplierLinks, "UUIMutliplierLinksPopup"},
            {PopupType.ConfirmUpgradePopup, "UUIConfirmUpgradePopup"},
            {PopupType.PetSkillsHoldPopup, "UUIPetHoldBehaviour"},
            {PopupType.BattleEventMilestonesPopup, "UUIBattleEventMilestonesClaimPopup"},
            {PopupType.AppReviewV2, "UUIAppReviewV2"},
            {PopupType.GuildShopLogPopup, "UUIGuildShopLogPopup"},
            {PopupType.LocationLockedPopup, "UUILocationLockedPopup"},
            {PopupType.Pet, "UUIPetPopup"},
            {PopupType.GuildSendNotification, "UUIGuildSendNotificationPopup"},
            {PopupType.EventBattleDefeat, "UUIEventBattleDefeatPopup"},
            {PopupType.EarnGems, "UUIEarnGemsPopup"},
            {PopupType.MiniEventMilestones, "UUIMiniEventMilestonesPopup"},
            {PopupType.PetConfigSelection, "UUIPetConfigSelectionPopup"},
            {PopupType.PetSkillUpgrade, "UUIUpgradePetSkillPopup"},
            {PopupType.PetEvolve, "UUIEvolvePetPopup"},
            {PopupType.BattleEnemyDescription, "UUIBattleEnemyPopup"},
            {PopupType.GlyphTransmutation, "UUIGlyphUpgradePopup"},
            {PopupType.TalentSkillsHoldPopup, "UUIPetHoldBehaviour"},
            {PopupType.FindThemAll, "UUIFindThemAllPopup"},
            {PopupType.IntensityInfo, "UUIIntensityTooltipPopup"},
            {PopupType.QuestCriterium, "UUIQuestCriteriumInfoPopup"},
            {PopupType.ChampionshipsRewards, "UUIChampionshipsRankingRewardsPopup"}
        };

        /// <summary>
        /// Created instances by type. GetPopup reuses an entry without loading, and
        /// DestroyIfNecessary removes and destroys it after hiding unless KeepPopup says to keep
        /// it.
        /// </summary>
        private readonly Dictionary<PopupType, GenericPopupBehaviour> _popups = new Dictionary<PopupType, GenericPopupBehaviour>();
        /// <summary>
        /// Stack of shown or concealed popups: the last entry is the current popup, and an entry's
        /// index fixes its depth.
        /// </summary>
        private readonly List<PopupQueueInfo> _openedPopups = new List<PopupQueueInfo>();

        /// <summary>
        /// Alerts waiting or on screen. The head stays queued while it is shown and is dequeued
        /// when the alert hides, so a count of one usually means an alert is visible.
        /// </summary>
        private readonly ConcurrentQueue<AlertInfo> _alertQueue = new ConcurrentQueue<AlertInfo>();
        /// <summary>
        /// Popups pushed back because a popup with precedence was on top; ShowNextPopup takes them
        /// out one at a time.
        /// </summary>
        private readonly ConcurrentQueue<PopupQueueInfo> _popupQueue = new ConcurrentQueue<PopupQueueInfo>();
        /// <summary>
        /// ShowPopup calls made while a sprite-sheet popup was loading; ShowWaitingPopups replays
        /// them in arrival order.
        /// </summary>
        private readonly List<PopupQueueInfo> _waitingPopups = new List<PopupQueueInfo>();

        private TweenBase _backgroundAnimation;

        /// <summary>
        /// Depth of the first stack entry; each later entry sits one DEPTH_POPUP_STEP higher, so
        /// the third popup is at 6200.
        /// </summary>
        private const int DEPTH_INITIAL = 6000;
        private const int DEPTH_POPUP_STEP = 100;
        /// <summary>
        /// Background and blocker sit this far below the depth computed for the top popup, so they
        /// cover everything beneath it but not the popup itself.
        /// </summary>
        private const int DEPTH_COLLIDER_OFFSET = -2;
        /// <summary>
        /// Uncovered top and bottom menus go this far above the background depth, which puts them
        /// over the top popup.
        /// </summary>
        private const int DEPTH_MENUS_OFFSET = 50;
        
        /// <summary>
        /// True while a sprite-sheet popup is loading. In that time ShowPopup parks new requests in
        /// _waitingPopups, and IsLoadingPopup reports true.
        /// </summary>
        private bool _isCreatingPopup;
        /// <summary>
        /// Only the most recently started show and hide tweens are tracked;
        /// IsHidingOrShowingCurrently reads them so that blocker taps are ignored during an
        /// animation.
        /// </summary>
        private TweenBase _currentShowAnim;
        private TweenBase _currentHideAnim;

        /// <summary>
        /// A level-up may not appear on any of the listed battle screens or the Empty screen, nor
        /// over an auto-battle victory popup. An empty stack or any other top popup allows it.
        /// </summary>
        private bool CanShowLevelUp()
        {
            var currentScreen = GameMaster.Switcher.CurrentScreen;
            if (currentScreen == GameplayScreen.DailyDemonBattle ||
                currentScreen == GameplayScreen.DailyDungeonBattle ||
                currentScreen == GameplayScreen.BossBattle ||
                currentScreen == GameplayScreen.SurvivalBattle ||
                currentScreen == GameplayScreen.PowerTrialBattle ||
                currentScreen == GameplayScreen.Battle ||
                currentScreen == GameplayScreen.Empty ||
                currentScreen == GameplayScreen.BossChallengeBattle)
                return false;

            var currentPopup = GetCurrentPopup();
            if (currentPopup == null)
            {
                return true;
            }

            if (currentPopup.PopupType == PopupType.BattleVictoryAuto)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The alert shows at once only when the queue was empty before it. Otherwise it waits, and
        /// ShowNextPopup shows the next head after the visible alert is hidden.
        /// </summary>
        public void ShowAlert(AlertInfo info)
        {
            _alertQueue.Enqueue(info);

            if (_alertQueue.Count == 1)
            {
                ShowPopup(PopupType.Alert, info);
            }
            else
            {
                Log.Message(MessageType.Debug, "queue alert");
            }
        }

        /// <summary>
        /// Depth one step above the top of the stack: with two popups open this is 6000 + 100 × 3 =
        /// 6300.
        /// </summary>
        public int NextDepth()
        {
            return DEPTH_INITIAL + DEPTH_POPUP_STEP * (_openedPopups.Count + 1);
        }

        /// <summary>
        /// With two popups open this gives 6200, one step above the top popup, which the
        /// renumbering puts at 6100.
        /// </summary>
        public int CurrentDepth()
        {
            return DEPTH_INITIAL + DEPTH_POPUP_STEP * _openedPopups.Count;
        }

        /// <summary>
        /// Returns 0 when no popup is open.
        /// </summary>
        public int CurrentPopupDepth()
        {
            var currentPopup = GetCurrentPopup();
            return currentPopup != null ? currentPopup.GetDepth() : 0;
        }

        /// <summary>
        /// Renumbers every live popup to 6000 + 100 × its stack index, then places the background
        /// and blocker two below a depth based on the top popup, one step higher when a popup is
        /// about to be added. Example, when GetDepth reports the value just set: popups at 6000 and
        /// 6100 give 6100, or 6200 with willShowPopup, and the blocker goes to 6098 or 6198. With
        /// no popup the result is 6100, or 6200 with willShowPopup.
        /// </summary>
        private int SetupBackgroundAndBlockerDepth(bool willShowPopup)
        {
            for (var i = 0; i < _openedPopups.Count; i++)
            {
                var popup = _openedPopups[i];
                // Entries whose instance is gone are skipped but keep their index, so the depths
                // of later popups do not shift.
                if (popup.PopupInstance == null || popup.PopupInstance.Destroyed()) continue;
                _openedPopups[i].PopupInstance.SetDepth(DEPTH_INITIAL + DEPTH_POPUP_STEP * i);
            }

            var currentPopup = GetCurrentPopup();

            var newBackgroundDepth = (currentPopup != null ? currentPopup.GetDepth() : DEPTH_INITIAL + DEPTH_POPUP_STEP) + (willShowPopup ? DEPTH_POPUP_STEP : 0);
            
            UUIBlocker.SetSortingOrder(UUIBlockerType.Popup, newBackgroundDepth + DEPTH_COLLIDER_OFFSET);

            _alphaBackgroundCanvas.overrideSorting = true;
            _alphaBackgroundCanvas.sortingOrder = newBackgroundDepth + DEPTH_COLLIDER_OFFSET;
            
            return newBackgroundDepth;
        }

        /// <summary>
        /// Runs after every change to the stack. It re-places the background and blocker and starts
        /// the fade-out when the stack is empty. It lifts the top or bottom menu above the
        /// background only when the top popup asks to uncover it; otherwise that menu's depth is
        /// reset.
        /// </summary>
        private void SetDepth()
        {
            var backgroundDepth = SetupBackgroundAndBlockerDepth(false);

            if (_openedPopups.Count <= 0)
            {
                AnimateBackground(false);
            }

            var currentPopup = GetCurrentPopup();
            if (currentPopup == null || currentPopup.UncoverTopMenu == false)
            {
                QLInterfaceLoader.ResetTopMenuDepth();
            }
            else
            {
                // With one popup at 6000 the background depth is 6000, so the menu goes to 6050,
                // above that popup.
                QLInterfaceLoader.SetTopMenuDepth(backgroundDepth + DEPTH_MENUS_OFFSET);
            }
            if (currentPopup == null || currentPopup.UncoverBottomMenu == false)
            {
                QLInterfaceLoader.ResetBottomMenuDepth();
            }
            else
            {
                QLInterfaceLoader.SetBottomMenuDepth(backgroundDepth + DEPTH_MENUS_OFFSET);
            }
        }

        /// <summary>
        /// Destroys cached popups and forgets every opened, queued, parked and alert entry. Without
        /// force, the Android and iOS flags can turn the call into a no-op. The current popup's
        /// object is spared unless clearCurrent is set, but its stack entry is still removed.
        /// </summary>
        public void Clear(bool force = false, bool clearCurrent = false)
        {
            if (force == false)
            {
                if (Device.Platform == Platform.Android && GameMaster.Flags.ClearPopupsAndroid == false ||
                    Device.Platform == Platform.iOS && GameMaster.Flags.ClearPopupsiOS == false)
                {
                    GLog.Info("Do not clearing popups");
                    return;
                }
            }

            GenericPopupBehaviour currentPopup = GetCurrentPopup();

            // Keys are collected here and removed after the loop, so _popups is not changed while
            // it is being walked.
            var toRemove = new List<PopupType>();

            foreach (var kv in _popups.Each())
            {
                if (currentPopup == null || clearCurrent || kv.Key != currentPopup.PopupType)
                {
                    toRemove.Add(kv.Key);
                    // The object is deactivated first because Unity's Destroy only takes effect at
                    // the end of the frame.
                    kv.Value.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(kv.Value.gameObject);
                }
            }

            for (var i = 0; i < toRemove.Count; i++)
            {
                _popups.Remove(toRemove[i]);
            }

            _openedPopups.Clear();

            _alertQueue.Clear();
            _popupQueue.Clear();
            _waitingPopups.Clear();

            GLog.Info("Popups cleared!");
        }

        /// <summary>
        /// Alerts are never put here, because they live in _alertQueue. The entry holds no
        /// instance, so showing it later goes through GetPopup again. EnqueueBefore gets a
        /// predicate that matches queued entries with a larger ShowPriority than this popup's.
        /// </summary>
        private void EnqueuePopup(GenericPopupBehaviour popup, object parameter, Action onOpened,
            Action onClosed)
        {
            if (popup == null)
            {
                Log.Message(MessageType.Warning, "trying to queue null popup");
                return;
            }

            if (popup.PopupType == PopupType.Alert)
            {
                return;
            }

            _popupQueue.EnqueueBefore(new PopupQueueInfo(popup.PopupType, parameter, onOpened, onClosed, null, popup.ShowPrioryty),
                info => info.ShowPriority > popup.ShowPrioryty);

            Log.Message(MessageType.Debug, "queue popup in: ", popup.PopupType);
        }

        /// <summary>
        /// Main entry point. Requests are diverted in this order: battle logs under the TestDots
        /// setting, locked features, calls made during a sprite-sheet load (parked), and a level-up
        /// that cannot show yet (held). Everything else loads its instance through GetPopup. Its
        /// callback runs at once for cached or unknown types and later after a load, and there it
        /// decides whether to queue the popup, conceal the current one, or push the new one.
        /// </summary>
        public void ShowPopup(PopupType type, object parameter = null, Action onOpened = null, Action onClosed = null)
        {
            if (GameplaySettings.TestDots.Get())
            {
                if (type == PopupType.BattleLog || type == PopupType.BattleLogNew)
                {
                    AlertManager.Instance.ShowUntranslatedAlert("Battle doesn't contain logs (battle_v2)");
                    return;
                }
            }

            if(GameMaster.World.FeaturesUnlock.ShouldShowPopup(type) == false)
            {
                GameMaster.World.FeaturesUnlock.ShowLockedInfo(type);
                return;
            }

            // Parking keeps a second load from starting before the first callback clears the flag.
            // The parked entry records priority 0, but replaying it calls ShowPopup again, which
            // uses the loaded popup's own ShowPrioryty.
            if (_isCreatingPopup)
            {
                _waitingPopups.Add(new PopupQueueInfo(type, parameter, onOpened, onClosed, null, 0));
                return;
            }

            // Holding the level-up still lets one parked request proceed.
            if (type == PopupType.LevelUp && CanShowLevelUp() == false)
            {
                _levelUpPopupInfo = new PopupQueueInfo(type, parameter, onOpened, onClosed, null, 0);
                ShowWaitingPopups();
                return;
            }

            if (type == PopupType.Alert)
            {
                QLTutorialManager.BreakTutorial();
            }
            
            // With an empty stack the background and blocker are placed before the load, so they
            // already cover the screen while an asynchronous load runs; otherwise they are placed
            // in the callback.
            var wasBackgroundSet = false;
            if (GetCurrentPopup() == null)
            {
                wasBackgroundSet = true;
                SetupBackgroundAndBlockerDepth(true);
            }
            

            // The blocker goes on before loading, so input is held until the popup shows or the
            // load fails.
            UUIBlocker.Enable(UUIBlockerType.Popup, true);

            GetPopup(type, popup =>
            {
                if (!wasBackgroundSet)
                {
                    SetupBackgroundAndBlockerDepth(true);
                }

                // Unknown type or failed load: depths fall back to the current stack, and the
                // blocker is released if nothing is open.
                if (popup == null)
                {
                    GLog.Error("missing popup", type);

                    SetupBackgroundAndBlockerDepth(false);

                    if (_openedPopups.Count == 0)
                    {
                        UUIBlocker.Enable(UUIBlockerType.Popup, false);
                    }
                    return;
                }

                // Queue instead of show when an alert is on top (an alert arriving here is dropped
                // by EnqueuePopup but stays in _alertQueue). A non-alert is also queued when its
                // ShowPrioryty is larger than the current one's, or equal to it when the current
                // popup has DoNotOpenOtherPopups. Example: if the current popup has priority 1 and
                // no such flag, a new popup at 1 shows and one at 2 is queued. An alert over a
                // non-alert always shows.
                var currentPopup = GetCurrentPopup();
                if (currentPopup != null &&
                    (currentPopup.PopupType == PopupType.Alert || 
                     popup.PopupType != PopupType.Alert &&
                     ((currentPopup.DoNotOpenOtherPopups && popup.ShowPrioryty >= currentPopup.ShowPrioryty) ||
                      (!currentPopup.DoNotOpenOtherPopups && popup.ShowPrioryty > currentPopup.ShowPrioryty))))
                {
                    SetupBackgroundAndBlockerDepth(false);
                    EnqueuePopup(popup, parameter, onOpened, onClosed);

                    return;
                }

                // A held level-up goes first: this popup goes to the priority queue and the
                // level-up is shown in its place.
                if (CanShowLevelUp() && _levelUpPopupInfo != null && type != PopupType.LevelUp)
                {
                    SetupBackgroundAndBlockerDepth(false);
                    EnqueuePopup(popup, parameter, onOpened, onClosed);
                    ShowPopup(_levelUpPopupInfo.Type, _levelUpPopupInfo.Parameter, _levelUpPopupInfo.OnOpened, _levelUpPopupInfo.OnClosed);
                    _levelUpPopupInfo = null;
                    return;
                }

                // The current popup is concealed (hidden but left on the stack) when the new one
                // hides others and the current one is not forced to stay, or when the same type is
                // being reopened.
                if (currentPopup != null && ((popup.HideOtherPopups && (currentPopup.ForceStayOnScreen == false)) || currentPopup.PopupType == type))
                {
                    ConcealCurrentPopup();
                }

                // Pushing before SetDepth makes the new popup the top entry, so it gets the
                // highest depth.
                _openedPopups.Add(new PopupQueueInfo(type, parameter, onOpened, onClosed, popup, popup.ShowPrioryty));

                SetDepth();

                EnablePopup(popup, true);

                QLFirebaseAnalytics.Instance.LogEvent("popup_show",
                    "popup_type",
                    popup.PopupType.ToString());

                // Show may return no tween; in that case onOpened runs right away instead of when
                // the animation ends.
                var showTween = _currentShowAnim = popup.Show(parameter);
                GameMaster.Optimization.UpdateFramerate();

                if (showTween != null)
                {
                    var originalOnFinish = showTween.OnFinish;

                    // The tween's own OnFinish is kept and called inside the wrapper. The wrapper
                    // returns early if this manager was destroyed in the meantime, and onOpened is
                    // then skipped.
                    showTween.OnFinish = () =>
                    {
                        if (this == null || this.Destroyed())
                        {
                            return;
                        }

                        RuntimeProfiler.OnPopupOpened(type);

                        if (originalOnFinish != null)
                            originalOnFinish();
                        if (onOpened != null)
                            onOpened();
                        GameMaster.Optimization.UpdateFramerate();
                    };
                }
                else
                {
                    RuntimeProfiler.OnPopupOpened(type);

                    if (onOpened != null)
                    {
                        onOpened();
                    }
                }

                popup.ShowHiddenObjects();

                OnPopupOpened();

                GameMaster.Events.Rise(GameEventType.PopupOpened, type);

                EnablePopup(popup, true);
                // Replays the oldest parked request now that this popup is in place.
                ShowWaitingPopups();
            });
        }

        /// <summary>
        /// Takes only the first parked entry. Each completed ShowPopup calls back here, so the list
        /// drains one request per shown popup.
        /// </summary>
        private void ShowWaitingPopups()
        {
            if (_waitingPopups.Count > 0)
            {
                var waitingPopup = _waitingPopups[0];
                _waitingPopups.RemoveAt(0);

                ShowPopup(waitingPopup.Type, waitingPopup.Parameter, waitingPopup.OnOpened, waitingPopup.OnClosed);
            }
        }

        /// <summary>
        /// When the flag allows, a popup with an INotDeactivatedPopup component only has its canvas
        /// toggled and its object stays active; other popups use Enable and Disable. A null popup
        /// is only logged when enabling.
        /// </summary>
        private static void EnablePopup(GenericPopupBehaviour popup, bool enable)
        {
            if (popup == null)
            {
                if (enable)
                {
                    Log.Message(MessageType.Warning, "Tried to enable popup but it is nulled or it is destroyed already");
                }
                return;
            }

            if (GameMaster.Flags.IsNotDeactivatedPopupInterfaceEnabled)
            {
                var notDeactivatedPopup = popup.GetComponent<INotDeactivatedPopup>();
                if (notDeactivatedPopup != null)
                {
                    if (enable)
                        notDeactivatedPopup.EnableCanvas();
                    else
                        notDeactivatedPopup.DisableCanvas();

                    return;
                }
            }

            if (enable)
                popup.Enable();
            else
                popup.Disable();
        }

        /// <summary>
        /// Closes the topmost entry of the given type. The entry leaves the stack and depths are
        /// redone at once. OnClosed, the PopupClosed event and the menu and back-button checks also
        /// run at once. Disabling the popup, dequeuing the alert, possible destruction and
        /// ShowNextPopup wait for the hide tween to end.
        /// </summary>
        public void HidePopup(PopupType type)
        {
            // IsPopupVisible is false for an entry whose instance is null or destroyed, so such a
            // type is never hidden here.
            if (!IsPopupVisible(type))
            {
                return;
            }

            Log.Message(MessageType.Debug, "hidding popup: " + type);

            var index = -1;
            // Searching from the top picks the newest entry when one type is on the stack twice.
            // This happens after the current type is reopened, which conceals the old entry and
            // pushes a new one with the same instance.
            for (var i = _openedPopups.Count - 1; i >= 0; i-- )
            {
                if (_openedPopups[i].Type == type)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
            {
                Log.Message(MessageType.Warning, "no opened popup: " + type);
                return;
            }

            var info = _openedPopups[index];
            var popup = info.PopupInstance;

            _openedPopups.RemoveAt(index);

            SetDepth();

            QLFirebaseAnalytics.Instance.LogEvent("popup_hide",
                "popup_type",
                popup.PopupType.ToString());
            var hideTween = _currentHideAnim = popup.Hide();
            GameMaster.Optimization.UpdateFramerate();
            if (hideTween != null)
            {
                var originalOnFinish = hideTween.OnFinish;

                hideTween.OnFinish = () =>
                {
                    if(originalOnFinish != null) originalOnFinish();
                    
                    EnablePopup(popup, false);

                    if (_alertQueue.Count > 0)
                    {
                        _alertQueue.Dequeue();
                    }

                    DestroyIfNecessary(popup.PopupType);

                    ShowNextPopup();
                    GameMaster.Optimization.UpdateFramerate();
                };
            }
            else
            {
                EnablePopup(popup, false);

                // Without a tween, the alert queue head is only dequeued when the hidden popup is
                // itself an alert.
                if (popup.PopupType == PopupType.Alert && _alertQueue.Count > 0)
                {
                    _alertQueue.Dequeue();
                }

                DestroyIfNecessary(popup.PopupType);

                ShowNextPopup();
            }

            popup.HideObjects();

            OnPopupClosed();

            if (info.OnClosed != null)
            {
                info.OnClosed();
            }

            GameMaster.Events.Rise(GameEventType.PopupClosed, type);
        }

        /// <summary>
        /// Returns true when the platform's keep list for the device's memory class holds the type:
        /// High uses the HD list and any other known class uses the SD list. An Unknown memory
        /// class, or any platform other than Android and iOS, keeps nothing.
        /// </summary>
        private bool KeepPopup(PopupType type)
        {
            if (Device.GetMemoryEfficiency() == Device.MemoryEfficiency.Unknown)
            {
                return false;
            }

            switch (Device.Platform)
            {
                case Platform.Android:
                    var matchedAnroidHd = Device.GetMemoryEfficiency() == Device.MemoryEfficiency.High;
                    return matchedAnroidHd ? GameMaster.Flags.KeepPopups_Android_HD.Contains(type) : GameMaster.Flags.KeepPopups_Android_SD.Contains(type);
                case Platform.iOS:
                    var matchedIosHd = Device.GetMemoryEfficiency() == Device.MemoryEfficiency.High;
                    return matchedIosHd ? GameMaster.Flags.KeepPopups_iOS_HD.Contains(type) : GameMaster.Flags.KeepPopups_iOS_SD.Contains(type);
                default:
                    GLog.Warning("unsupported platform to keep popup", Device.Platform);
                    return false;
            }
        }

        /// <summary>
        /// Leaves the instance cached when it is kept or when the stack still holds an entry of
        /// this type, such as a concealed one. Otherwise it removes the instance from the cache and
        /// destroys it, so the next show loads it again.
        /// </summary>
        private void DestroyIfNecessary(PopupType type)
        {
            if (KeepPopup(type))
            {
                return;
            }

            for (var i = 0; i < _openedPopups.Count; ++i)
            {
                if (_openedPopups[i].Type == type)
                {
                    return;
                }
            }

            GenericPopupBehaviour popup;
            if (_popups.TryGetValue(type, out popup))
            {
                _popups.Remove(type);
                popup.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(popup.gameObject);

                ResourceLoader.ExecuteOnPopupClosed();
            }

            // Reached whenever the type is not kept and no stack entry of it remains, even if no
            // instance was cached.
            RuntimeProfiler.OnPopupClosed(type);
        }

        /// <summary>
        /// Chooses what follows a closed popup: the alert queue head, then a held level-up if
        /// allowed, then one priority-queue entry, and otherwise it brings back the concealed top
        /// popup.
        /// </summary>
        private void ShowNextPopup()
        {
            if (_alertQueue.Count > 0)
            {
                // Peek, not Dequeue, because the alert stays queued until it is hidden.
                ShowPopup(PopupType.Alert, _alertQueue.Peek());
            }
            else if (CanShowLevelUp() && _levelUpPopupInfo != null)
            {
                ShowPopup(_levelUpPopupInfo.Type, _levelUpPopupInfo.Parameter, _levelUpPopupInfo.OnOpened, _levelUpPopupInfo.OnClosed);
                _levelUpPopupInfo = null;
            }
            else if (_popupQueue.Count > 0)
            {
                // For a cached or unknown type, ShowPopup runs synchronously. If the count then
                // equals the count before Dequeue, the popup was pushed straight back into the
                // queue. Example: 2 entries, Dequeue leaves 1, re-queuing makes 2. In that case
                // the top popup is revealed so that something stays visible.
                var count = _popupQueue.Count;

                var info = _popupQueue.Dequeue();
                ShowPopup(info.Type, info.Parameter, info.OnOpened, info.OnClosed);

                if (count == _popupQueue.Count)
                {
                    RevealCurrentPopup();
                }
            }
            else
            {
                RevealCurrentPopup();
            }
        }

        public void ShowIfNotVisible(PopupType type, object parameter = null, Action onOpened = null, Action onClosed = null)
        {
            if (IsPopupVisible(type))
                return;
            
            ShowPopup(type, parameter, onOpened, onClosed);
        }

        /// <summary>
        /// Types are collected first because HidePopup changes the stack; closing runs top first.
        /// </summary>
        public void CloseAllPopups()
        {
            var popupsToClose = new List<PopupType>();
            for (int i = _openedPopups.Count - 1; i >= 0; i--)
                popupsToClose.Add(_openedPopups[i].Type);

            for (int i = 0; i < popupsToClose.Count; i++)
                HidePopup(popupsToClose[i]);

            // The back-button check and the background fade run at once, not after the hide tweens
            // finish.
            CheckBackButton();
            
            AnimateBackground(false);
        }

        public void CleanQueuedPopups()
        {
            _popupQueue.Clear();
        }

        /// <summary>
        /// Relies on Unity's object-to-bool conversion, which is false for null and destroyed
        /// instances.
        /// </summary>
        public bool IsPopupVisible(PopupType type)
        {
            return GetOpenedPopup(type);
        }

        protected override void Awake()
        {
            // A manager that wakes later replaces Instance.
            Instance = this;

            ListenToEvents(GameEventType.ScreenChanged);

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.ScreenChanged:
                    // A screen change may leave a battle screen, which is when a held level-up can
                    // appear.
                    CheckIfLevelUpIsAvailable();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private void CheckIfLevelUpIsAvailable()
        {
            if (_levelUpPopupInfo == null || !CanShowLevelUp())
            {
                return;
            }

            ShowPopup(_levelUpPopupInfo.Type, _levelUpPopupInfo.Parameter, _levelUpPopupInfo.OnOpened, _levelUpPopupInfo.OnClosed);
            _levelUpPopupInfo = null;
        }

        /// <summary>
        /// Hides the top popup without removing its entry, so RevealCurrentPopup can show it again
        /// with its stored parameter and callbacks. The tween returned by Hide is not kept.
        /// </summary>
        private void ConcealCurrentPopup()
        {
            var info = GetCurrentPopupInfo();
            if (info == null)
            {
                return;
            }

            info.Concealed = true;

            Log.Message(MessageType.Debug, "concealing popup: " + info.Type);
            info.PopupInstance.Hide();
            info.PopupInstance.HideObjects();
        }

        /// <summary>
        /// Acts only when no alert is pending. The top entry is shown again when it is concealed or
        /// its instance is not enabled. It is removed first because ShowPopup pushes a fresh entry,
        /// and its onOpened runs again.
        /// </summary>
        private void RevealCurrentPopup()
        {
            if (_alertQueue.Count > 0 || _openedPopups.Count == 0)
            {
                return;
            }

            var index = _openedPopups.Count - 1;
            var info = _openedPopups[index];
            if (!info.Concealed && info.PopupInstance.IsEnabled())
            {
                return;
            }

            _openedPopups.RemoveAt(index);

            info.Concealed = false;

            Log.Message(MessageType.Debug, "reviling popup: " + info.PopupInstance.PopupType);
            ShowPopup(info.Type, info.Parameter, info.OnOpened, info.OnClosed);
        }

        /// <summary>
        /// Wires the button to OnButtonBack and starts it hidden at depth 1000.
        /// </summary>
        private void CreateBackButton()
        {
            _backButton.Initialize(OnButtonBack);
            _backButton.gameObject.SetActive(false);
            _backButton.SetDepth(1000);
        }

        /// <summary>
        /// Does nothing while any popup is open, so with a popup on top the button keeps whatever
        /// state it had.
        /// </summary>
        public void ShowBackButton(GenericPanel panel)
        {
            if (GetCurrentPopup() != null)
            {
                return;
            }

            if (panel == null)
            {
                return;
            }

            if (_backButtonInitialized == false)
            {
                CreateBackButton();
                _backButtonInitialized = true;
            }

            if (_backButton != null)
            {
                _backButton.SetupRelativePosition(panel.BackButtonRect());
                _backButton.SetIconScale(panel.BackButtonScale);
                _backButton.gameObject.SetActive(true);
            }
        }

        public void HideBackButton()
        {
            if (_backButton == null)
            {
                return;
            }

            _backButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// A top popup without HasBackButton absorbs the press; with no popup open, the current
        /// screen panel handles it.
        /// </summary>
        private void OnButtonBack()
        {
            var popup = GetCurrentPopup();
            if (popup != null)
            {
                if (popup.HasBackButton)
                {
                    HidePopup(popup.PopupType);
                }
            }
            else
            {
                var panel = GameMaster.Switcher.GetCurrentPanel();
                if (panel != null)
                {
                    panel.Back();
                }
            }
        }

        /// <summary>
        /// Picks the panel that decides the button: the top popup if it is a GenericPanel, else the
        /// given panel, else the switcher's current panel. Passing the upcoming panel lets the
        /// button follow a screen that is not current yet.
        /// </summary>
        public void CheckBackButtonWithNextPanel(GenericPanel screenPanel) 
        {
            if (GameMaster.Switcher == null)
            {
                return;
            }

            var panel = GetCurrentPopup() as GenericPanel ?? screenPanel ?? GameMaster.Switcher.GetCurrentPanel();
            if (panel == null || panel.HasBackButton == false)
            {
                HideBackButton();
            }
            else
            {
                ShowBackButton(panel);
            }
        }

        private void CheckBackButton()
        {
            CheckBackButtonWithNextPanel(null);
        }

        private void CheckMenu()
        {
            // Menus follow the same choice of panel, but without an upcoming panel.
            var panel = GetCurrentPopup() as GenericPanel ?? GameMaster.Switcher.GetCurrentPanel();
            GameMaster.Switcher.ChangeMenusVisibility(panel, true);
        }

        /// <summary>
        /// Fades the background in only for the first popup on the stack. An alert being shown
        /// still sits in its own queue, so a queue length of 0 or 1 both qualify.
        /// </summary>
        private void OnPopupOpened()
        {
            if (_openedPopups.Count == 1 && _alertQueue.Count == 0 || 
                _openedPopups.Count == 1 && _alertQueue.Count == 1)
            {
                var popup = GetCurrentPopup();
                if (popup == null)
                {
                    AnimateBackground(false);
                }
                else
                {
                    AnimateBackground(true, popup.BackgroundAlpha);
                }
            }

            CheckBackButton();
            CheckMenu();
        }

        /// <summary>
        /// A closing alert stays queued until its hide tween ends, so a queue of one still allows
        /// the fade-out.
        /// </summary>
        private void OnPopupClosed()
        {
            if (_openedPopups.Count == 0 && _alertQueue.Count <= 1)
            {
                AnimateBackground(false);
            }

            CheckBackButton();
            CheckMenu();
        }

        /// <summary>
        /// Calls onLoaded synchronously for cached instances and for unknown types (with null), and
        /// asynchronously otherwise. When the first load of a local popup returns null, it retries
        /// the same path with the loader's last argument set to true. Sprite-sheet popups set
        /// _isCreatingPopup for the duration of their load.
        /// </summary>
        private void GetPopup(PopupType type, Action<GenericPopupBehaviour> onLoaded)
        {
            GenericPopupBehaviour popup;
            if (_popups.TryGetValue(type, out popup))
            {
                onLoaded(popup);
                return;
            }

            string assetName;
            if (LocalPopupAssets.TryGetValue(type, out assetName))
            {
                var path = $"{LOCAL_POPUPS_PATH}{assetName}";
                ResourceLoader.LoadAsync<GameObject>(path, loaded =>
                {
                    if (loaded != null)
                    {
                        onLoaded(CreatePopup(loaded, type));
                    }
                    else
                    {
                        ResourceLoader.LoadAsync<GameObject>(path, loadedNonTablet =>
                        {
                            onLoaded(CreatePopup(loadedNonTablet, type));
                        }, true);
                    }
                }, false);
                return;
            }

            if (PopupAssets.TryGetValue(type, out assetName))
            {
                var spriteSheetName = "gui_popup_" + assetName.ToLower();

                _isCreatingPopup = true;
                GameMaster.Optimization.UpdateFramerate();

                ResourceLoader.LoadFromMixedGraphics(spriteSheetName, assetName, template =>
                {
                    _isCreatingPopup = false;
                    onLoaded(CreatePopup(template, type));
                    GameMaster.Optimization.UpdateFramerate();
                }, false, false);
                return;
            }

            onLoaded(null);
        }

        /// <summary>
        /// Returns the sprite-sheet and prefab names that GetPopup uses for PopupAssets types;
        /// local popups and unknown types report false.
        /// </summary>
        public bool GetPopupAssetName(PopupType popupType, out string assetName, out string prefabName)
        {
            if (!PopupAssets.TryGetValue(popupType, out prefabName))
            {
                assetName = null;
                return false;
            }

            assetName = "gui_popup_" + prefabName.ToLower();
            return true;
        }

        /// <summary>
        /// Instantiates the template under the screens parent with its local layout kept, tags it
        /// with its type and caches it. Returns null when the template is missing or has no
        /// GenericPopupBehaviour.
        /// </summary>
        private GenericPopupBehaviour CreatePopup(GameObject template, PopupType type)
        {
            if (template == null)
            {
                return null;
            }

            var instantiated = UnityEngine.Object.Instantiate(template, _uuiGameScreensParent, false);
            if (instantiated == null)
            {
                return null;
            }

            var popup = instantiated.GetComponent<GenericPopupBehaviour>();
            if (popup == null)
            {
                return null;
            }

            // The type comes from the request, so two types that share a prefab still report
            // different types.
            popup.PopupType = type;

            _popups[type] = popup;

            return popup;
        }

        /// <summary>
        /// Walks from the bottom, unlike HidePopup, and skips null or destroyed instances.
        /// </summary>
        private GenericPopupBehaviour GetOpenedPopup(PopupType type)
        {
            for (var i = 0; i < _openedPopups.Count; ++i)
            {
                if (_openedPopups[i].Type == type &&
                    _openedPopups[i].PopupInstance != null)
                {
                    return _openedPopups[i].PopupInstance;
                }
            }

            return null;
        }

        public GenericPopupBehaviour GetCurrentPopup()
        {
            var info = GetCurrentPopupInfo();
            return info != null ? info.PopupInstance : null;
        }

        public PopupType CurrentPopupType()
        {
            var cur = GetCurrentPopup();
            return cur != null ? cur.PopupType : PopupType.None;
        }

        private PopupQueueInfo GetCurrentPopupInfo()
        {
            // The last stack entry is the current popup; null when the stack is empty.
            return _openedPopups.Count > 0 ? _openedPopups[_openedPopups.Count - 1] : null;
        }

        /// <summary>
        /// Closes popups marked CloseOnPanelSwitch, top first; other popups stay across the screen
        /// change.
        /// </summary>
        public void ShowingNextScreen()
        {
            var popupToClose = new List<PopupType>();
            for (int i = _openedPopups.Count - 1; i >= 0; i--)
            {
                if (_openedPopups[i].PopupInstance.CloseOnPanelSwitch)
                {
                    popupToClose.Add(_openedPopups[i].Type);
                }
            }

            foreach (var type in popupToClose)
            {
                HidePopup(type);
            }
        }

        public bool IsAnyPopupOpened()
        {
            return _openedPopups.Count > 0;
        }

        /// <summary>
        /// Turns the blocker on right away when showing, but off only when the fade-out ends. A top
        /// popup with HideBlackBackground hides the background at once with no tween and leaves the
        /// blocker on. Otherwise the alpha tweens from its current value over 0.3 s of unscaled
        /// time, so a zero time scale does not stall it.
        /// </summary>
        private void AnimateBackground(bool show, float alphaValue = 0)
        {
            if (show)
            {
                UUIBlocker.Enable(UUIBlockerType.Popup, true);
            }

            // Stops any running fade so that two tweens never drive the alpha at once.
            TweensManager.RemoveAnimation(_backgroundAnimation);

            if (show)
            {
                var popup = GetCurrentPopup();
                if (popup != null && popup.HideBlackBackground)
                {
                    _alphaBackground.gameObject.Deactivate();
                    return;
                }
                else
                {
                    _alphaBackground.gameObject.Activate();
                }
            }

            _backgroundAnimation = new TweenCanvasGroupAlpha(_alphaBackground, _alphaBackground.alpha, show ? alphaValue : 0)
            {
                Time = 0.3f,
                Creator = this,
                OnFinish = () =>
                {
                    _alphaBackground.gameObject.ChangeActive(show);
                    UUIBlocker.Enable(UUIBlockerType.Popup, show);
                },
                UnscaledTime = true
            };

            _backgroundAnimation.Play();
        }

        /// <summary>
        /// Entry fields are readonly, so the topmost entry of the type is rebuilt with the new
        /// parameter, keeping its callbacks, instance, priority and concealed state. The new
        /// parameter takes effect the next time the popup is revealed.
        /// </summary>
        public void OverridePopupParam(PopupType type, object parameter)
        {
            for (var i = _openedPopups.Count - 1; i >= 0; i--)
            {
                if (_openedPopups[i].Type == type)
                {
                    var info = _openedPopups[i];
                    _openedPopups[i] = new PopupQueueInfo(type, parameter, info.OnOpened, info.OnClosed, info.PopupInstance, info.ShowPriority);
                    _openedPopups[i].Concealed = info.Concealed;
                    break;
                }
            }
        }
        
        /// <summary>
        /// A tap outside closes the current popup only when no tutorial is active, no tracked show
        /// or hide tween is playing, and the popup has an exit button.
        /// </summary>
        public void OnClickPopupManagerInputBlocker()
        {
            if (QLTutorialManager.Instance != null && QLTutorialManager.Instance.IsAnyTutorialActive())
            {
                return;
            }
            
            var currentPopup = GetCurrentPopup();
            
            if (IsHidingOrShowingCurrently() || currentPopup == null || currentPopup.HaveExitButton == false)
            {
                return;
            }
            
            currentPopup.CloseSelf();
        }

        private bool IsHidingOrShowingCurrently()
        {
            return (_currentHideAnim != null && _currentHideAnim.IsPlaying()) ||
                   (_currentShowAnim != null && _currentShowAnim.IsPlaying());
        }

        /// <summary>
        /// Also true while a sprite-sheet popup is loading; local asset loads are not counted.
        /// </summary>
        public bool IsLoadingPopup()
        {
            return IsHidingOrShowingCurrently() || _isCreatingPopup;
        }

        /// <summary>
        /// One popup request. PopupInstance is set only for stack entries; queued, parked and held
        /// entries carry null and load again when shown. Concealed is the only field that can
        /// change.
        /// </summary>
        private class PopupQueueInfo
        {
            public readonly PopupType Type;
            public readonly object Parameter;
            public readonly Action OnOpened;
            public readonly Action OnClosed;
            public readonly GenericPopupBehaviour PopupInstance;
            public readonly int ShowPriority;
            public bool Concealed;

            public PopupQueueInfo(PopupType type, object parameter, Action onOpened, Action onClosed, GenericPopupBehaviour popupInstance, int showPriority)
            {
                Type = type;
                Parameter = parameter;
                OnOpened = onOpened;
                OnClosed = onClosed;
                PopupInstance = popupInstance;
                ShowPriority = showPriority;
            }
        }
    }
}
