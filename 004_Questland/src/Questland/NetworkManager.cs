/*
 * Game-specific network manager that picks the web request backend, binds a parser to each named
 * response key, and turns request failures into maintenance, client update or reload flows.
 * Failures arrive through OnRequestFail, which either switches screen and runs CleanAll or goes
 * through ShowAlertAndReload into GameReload. GameReload moves to the main thread and sets the
 * static IsReloading guard. It then shows an empty screen, runs CleanAll, and starts the given
 * action one second later; IsReloading clears only when ReloadInternal's loading screen finishes.
 * The first Update subscribes to resource HTTP responses, which GetLastNetworkProblem compares by
 * timestamp with API and static data responses.
 */
using System;
using Tornelia.Stone.Network;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Questland
{
    public class NetworkManager : Tornelia.Stone.Network.NetworkManager
    {

        /// <summary>
        /// Fallback the CurrentWebRequestApi setter uses when None is assigned.
        /// </summary>
        public const QuestlandWebRequestApi DefaultWebRequestApi = QuestlandWebRequestApi.DotNet; //dot net by default

        /// <summary>
        /// The initial value alone does not touch WebRequestFactory.Default; the factory is
        /// configured only when the setter runs.
        /// </summary>
        static private QuestlandWebRequestApi _currentQuestlandWebRequestApi = QuestlandWebRequestApi.DotNet;
        static public QuestlandWebRequestApi CurrentWebRequestApi
        {
            get
            {
                return _currentQuestlandWebRequestApi;
            }
            // Assigning None is replaced by DefaultWebRequestApi with a log line, so the stored
            // value is never None afterwards. For example, setting None stores DotNet and passes
            // DotNet.ToWebRequestApi() to the factory.
            set
            {
                _currentQuestlandWebRequestApi = value;
                if (_currentQuestlandWebRequestApi == QuestlandWebRequestApi.None)
                {
                    Debug.Log("Could not set CurrentWebRequestApi to none. Fallbacking to default.");
                    _currentQuestlandWebRequestApi = DefaultWebRequestApi;
                }
                if (_currentQuestlandWebRequestApi == QuestlandWebRequestApi.None)
                {
                    Debug.LogError("Could not set CurrentWebRequestApi to none. Fallbacking to DotNet.");
                    _currentQuestlandWebRequestApi = QuestlandWebRequestApi.DotNet;
                }
                // Only BestHTTP installs a custom factory method, and it is assigned before
                // CurrentApi changes; other choices leave CustomWebRequestFactoryMethod as it was.
                if (_currentQuestlandWebRequestApi == QuestlandWebRequestApi.BestHTTP)
                {
                    WebRequestFactory.Default.CustomWebRequestFactoryMethod = QuestlandBestHTTP.CreateWebRequestBestHTTP;
                }
                // The game enum is mapped to the library's WebRequestApi, and that mapped value is
                // what the factory receives; the log shows both names.
                WebRequestApi wra = _currentQuestlandWebRequestApi.ToWebRequestApi();
                Debug.Log("Setting WebRequestAPI to: " + _currentQuestlandWebRequestApi.ToString() + " (" + wra.ToString() + ")");
                WebRequestFactory.Default.CurrentApi = wra;
            }
        }


        /// <summary>
        /// Becomes true on the first Update, so the OnHTTPResponse handler is attached only once.
        /// </summary>
        bool _isListeningForRemoteProviderResponses = false;
        /// <summary>
        /// Latest info from GameMaster.Resources.OnHTTPResponse, overwritten on every event,
        /// including with null. It is one of the three sources GetLastNetworkProblem compares.
        /// </summary>
        HTTPResponseInfo _remoteProviderReponse = null;

        /// <summary>
        /// Failure and all-completed callbacks are set first, then each response key is bound to a
        /// parser type together with its target and storage types. Several keys share a parser, as
        /// item and items_list both use UserItemParser, and many keys pair their parser with
        /// NullRevertible and NullData instead of a game model type.
        /// </summary>
        public NetworkManager()
        {
            SetOnRequestFailAction(OnRequestFail);
            SetOnAllRequestsCompleted(OnAllRequestsCompleted);

            RegisterParser<ChallengeCraftTabsParser, ChallengeCraftTab, ChallengeCraftTabData>("static_challenge_craft_tabs");
            RegisterParser<HeroChallengeCraftsParser, ChallengeCraftProgress, ChallengeCraftProgressData>("hero_challenge_crafts");
            RegisterParser<ChallengeCraftParser, ChallengeCraft, ChallengeCraftData>("static_challenge_crafts");
            RegisterParser<WearableSetsParser, WearableSet, WearableSetData>("wearable_sets");
            RegisterParser<ItemTemplateParser, ItemTemplate, ItemTemplateData>("item_templates");
            // hero and hero2 both fill Hero through HeroData, the second through
            // HeroPartialParser; OnAllRequestsCompleted later calls Hero.UpdatePartialData.
            RegisterParser<HeroParser, Hero, HeroData>("hero");
            RegisterParser<HeroPartialParser, Hero, HeroData>("hero2");
            RegisterParser<UserItemParser, GearItem, ItemData>("item");
            RegisterParser<UserItemParser, GearItem, ItemData>("items_list");
            RegisterParser<CorrectedUserItemParser, GearItem, ItemData>("corrected_items_list");
            RegisterParser<QuestParser, Quest, QuestData>("static_quests_list");
            RegisterParser<HeroQuestParser, Quest, QuestData>("hero_quests");
            //world
            RegisterParser<BattleLocationParser, BattleLocation, BattleLocationData>("static_battle_locations");
            RegisterParser<NewBattleLocationParser, BattleLocation, BattleLocationData>("static_battle_locations_new");
            RegisterParser<HeroStageParser, BattleStage, BattleStageData>("hero_stages");
            RegisterParser<HeroStageParserNew, BattleStage, BattleStageData>("hero_stages_new");

            RegisterParser<ChestParser, Chest, ChestData>("static_chests_list");

            RegisterParser<JourneyParser, Mission, JourneyData>("journeys_list");
            RegisterParser<JourneyTimeParser, GameTimers, TimersData>("journey_reload");
            RegisterParser<ShipParser, Ship, ShipData>("journey_ships");
            RegisterParser<MainMessageParser, MailMessage, MessageData>("messages_list");
            RegisterParser<ConfigParser, GameConfig, ConfigData>("config");
            RegisterParser<TokenParser, NullRevertible, NullData>("token");
            RegisterParser<PlayerHeroIdParser, NullRevertible, NullData>("player_hero_id");
            RegisterParser<PlayerHeroesParser, PlayerHero, PlayerHeroData>("player_heroes");
            RegisterParser<PlayerIDParser, NullRevertible, NullData>("player_id");
            RegisterParser<HeroIDParser, NullRevertible, NullData>("hero_id");
            RegisterParser<SpinInfoParser, SpinInfo, SpinInfoData>("static_spin_normal_config");
            RegisterParser<ShopParser, Shop, ShopData>("shops_list");
            RegisterParser<RewardParser, Reward, RewardData>("reward");
            RegisterParser<NPCParser, NPC, NPCData>("npcs_list");
            RegisterParser<DailyBonusParser, DailyBonus, DailyBonusData>("static_dailybonuses_list");
            RegisterParser<BattleParser, NullRevertible, NullData>("battle");
            RegisterParser<UserCheckNameErrorParser, NullRevertible, NullData>("name_error");
            RegisterParser<CraftingEnhanceParser, NullRevertible, NullData>("crafting_enhance_bonus");
            RegisterParser<StageParser, BattleStage, BattleStageData>("current_stage");
            RegisterParser<ChestContentParser, ChestContent, ChestContentData>("chest_preview");
            RegisterParser<BankParser, Bank, BankData>("bank");
            RegisterParser<TimersParser, GameTimers, TimersData>("timers");
            RegisterParser<BodyPartParser, BodyPart, BodyPartData>("static_barbershop_products");
            RegisterParser<FemaleBodyPartsParser, BodyPart, BodyPartData>("static_barbershop_female_products");
            RegisterParser<HeroBarbershopParser, BodyPart, BodyPartData>("hero_barbershop");
            RegisterParser<UserTokenParser, NullRevertible, NullData>("user_token");
            RegisterParser<DailyPointsRewardParser, DailyPointsReward, DailyPointsRewardData>("static_dailypoints_rewards");
            RegisterParser<PingParser, NullRevertible, NullData>("ping");
            RegisterParser<FeaturesUnlockParser, FeaturesUnlock, FeaturesUnlockData>("features_unlock");

            RegisterParser<ConsoleInfoParser, NullRevertible, NullData>("console");
            RegisterParser<GlyphUpgradeParser, NullRevertible, NullData>("glyph_upgrade_bonus");
            RegisterParser<MergeRecipesParser, MergeRecipe, MergeRecipeData>("static_mergerecipes_list");
            RegisterParser<EventMergerecipesLimitsParser, MergeRecipe, MergeRecipeData>("event_mergerecipes_limits");
            RegisterParser<ExtractRecipesParser, ExtractRecipe, ExtractRecipeData>("static_extractrecipes_list");
            RegisterParser<HeroExtractRecipeParser, ExtractRecipe, ExtractRecipeData>("hero_extractrecipes");
            // BankMonthlyCardParser writes this key's data into GameMaster.World.MonthlyCard.
            RegisterParser<BankMonthlyCardParser, MonthlyCard, MonthlyCardData>("monthlycard_rewards");
            RegisterParser<ItemUpgradeParser, NullRevertible, NullData>("item_upgrade_bonus");
            RegisterParser<RewardsPopupParser, NullRevertible, NullData>("rewards_popups");
            RegisterParser<GameHintParser, GameHint, GameHintData>("game_hints");
            RegisterParser<TransactionResultParser, NullRevertible, NullData>("transaction");
            RegisterParser<PremiumStoreProductParser, PremiumStoreProduct, PremiumStoreProductData>("static_premium_products");
            RegisterParser<HeroAvailableProductsParser, PremiumStoreProduct, PremiumStoreProductData>("hero_available_products");
            RegisterParser<EventRankingsParser, EventRanking, EventRankingData>("event_rankings");
            RegisterParser<RankingsParser, Ranking, RankingData>("rankings_list");
            RegisterParser<RankingRewardsParser, RankingRewards, RankingRewardsData>("ranking_rewards");
            RegisterParser<TavernEnergyParser, TavernEnergy, TavernEnergyData>("tavern_energy");
            RegisterParser<ExtraExtractPartParser, NullRevertible, NullData>("extract_extra_part");
            RegisterParser<QmarksParser, Qmark, QmarkData>("qmarks_descriptions");
            RegisterParser<SpinResultParser, NullRevertible, NullData>("spin_result");
            RegisterParser<MixedGraphicsParser, MixedGraphics, MixedGraphicsData>("mixed_graphics");
            RegisterParser<HeroProfileParser, HeroProfile, HeroData>("profile");
            RegisterParser<HeroProfileItemsParser, GearItem, ItemData>("profile_items_list");
            RegisterParser<SpinPreviewParser, SpinPreview, SpinPreviewData>("event_spin_preview");
            RegisterParser<SecretCodeRewardsByMeParser, SecretCodeReward, SecretCodeRewardData>("static_secretcode_rewards_byme");
            RegisterParser<SecretCodeRewardsByOthersParser, SecretCodeReward, SecretCodeRewardData>("static_secretcode_rewards_byothers");
            RegisterParser<HeroSecretCodeRewardByMeParser, SecretCodeReward, SecretCodeRewardData>("hero_secretcode_rewards_byme");
            RegisterParser<HeroSecretCodeRewardByOthersParser, SecretCodeReward, SecretCodeRewardData>("hero_secretcode_rewards_byothers");
            RegisterParser<SecretCodeUseResultParser, NullRevertible, NullData>("secretcode_use_result");
            RegisterParser<InfoNewsParser, Info, InfoData>("static_news_list");
            RegisterParser<StaticDataParser, NullRevertible, NullData>("static_data");
            // AssetsCRCParser stores this key's value in Settings.Instance.NewAssetsCRC through
            // ParseCustom.
            RegisterParser<AssetsCRCParser, NullRevertible, NullData>("assets_crc");
            RegisterParser<LocationDialogueParser, LocationDialogue, LocationDialogueData>("dialogs_list");
            RegisterParser<ProfileHeroPowerRankParser, HeroProfile, HeroData>("profile_heropower_rank");
            RegisterParser<PvPBattleParser, NullRevertible, NullData>("pvp_fight");
            RegisterParser<BarterShopParser, BarterShop, BarterShopData>("bartershops_list");
            RegisterParser<BarterShopComponentsParser, BarterShopComponent, BarterShopComponentData>("hero_bartershop_components");
            RegisterParser<PvpLeagueParser, PvpLeague, PvpLeagueData>("pvp_league");
            RegisterParser<PvpRewardsParser, PvpRewards, PvpRewardsData>("pvp_rewards");
            RegisterParser<PvpWinstreakParser, PvpWinstreak, PvpWinstreakData>("pvp_winstreak");
            RegisterParser<PvpMaintenanceParser, PvpMaintenance, PvpMaintenanceData>("pvp_maintenance");
            RegisterParser<PvpLeagueBattleHistoryParser, PvpBattleHistoryEntry, PvpBattleHistoryEntryData>("pvp_league_history");
            RegisterParser<TranslationParser, Translation, TranslationData>("static_client_strings");
            RegisterParser<CollectionSlotUpgradeResultParser, NullRevertible, NullData>("collection_slot_upgrade_result");
            RegisterParser<ChestOpeningParser, Draw, DrawData>("chest_result");
            RegisterParser<ItemReforgeParser, NullRevertible, NullData>("item_reforge");
            RegisterParser<HeroLocationsParser, BattleLocation, BattleLocationData>("hero_locations");
            RegisterParser<HeroLocationsParserNew, BattleLocation, BattleLocationData>("hero_locations_new");
            RegisterParser<ServerDomainsParser, NullRevertible, NullData>("server_domains");
            RegisterParser<ServerIPsParser, NullRevertible, NullData>("server_ips");
            RegisterParser<PvpBattleResultParser, NullRevertible, NullData>("pvp_battle_result");
            RegisterParser<HeroWelcomeOfferParser, HeroWelcomeOffer, HeroWelcomeOfferData>("hero_welcome_offers_id");
            RegisterParser<PvpLeaguePromotionInfoParser, PvpLeaguePromotionInfo, PvpLeaguePromotionInfoData>("pvp_prom_popup");
            RegisterParser<WorkersIPsParser, NullRevertible, NullData>("workers_ips");
            RegisterParser<WorkersFullParser, NullRevertible, NullData>("workers_url");
            RegisterParser<ServerTimestampParser, NullRevertible, NullData>("server_time");
            RegisterParser<CRCDetailsGlobalParser, NullRevertible, NullData>("static_details_crc");
            RegisterParser<NullParser, NullRevertible, NullData>("scheduled_maintenance_in");
            RegisterParser<SocialBarParser, SocialBar, SocialBarData>("social_bar");
            RegisterParser<BossChallengeBossParser, BossChallengeBossInfo, BossChallengeBossInfoData>("ch_boss");
            RegisterParser<BossChallengeBattleParser, NullRevertible, NullData>("ch_boss_battle");
            RegisterParser<BossChallengeBarParser, BossChallengeBar, BossChallengeBarData>("ch_boss_bar");
            RegisterParser<JungleSpinInfoParser, SpinInfo, SpinInfoData>("static_spin_watchads_config");
            //static news:
            RegisterParser<NewsTopParser, NewsTop, NewsTopData>("static_newstop");
            RegisterParser<NewsFeedParser, News, NewsData>("static_newsfeed");
            RegisterParser<BattleSimParser, NullRevertible, NullData>("battle_sim");
            RegisterParser<ClientFlagsParser, NullRevertible, NullData>("static_client_flags");
            RegisterParser<MyHeroPowerRankingParser, NullRevertible, NullData>("my_heropower_rank");
            RegisterParser<YmsgParser, NullRevertible, NullData>("ymsg");
            RegisterParser<PassiveEffectDescriptionParser, PassiveEffectDescription, PassiveEffectDescriptionData>("static_passive_effect_descriptions");
            RegisterParser<EventParserNew, Event, EventData>("current_event2");
            RegisterParser<EventProgressParserNew, EventProgress, EventProgressData>("event_progresses2");
            RegisterParser<EventMilestonesTakenParser, NullRevertible, NullData>("event_milestones_taken");
            RegisterParser<EventTopHeroParser, TopEventRankingPlayer, TopEventRankingPlayerData>("event_top_players");
            RegisterParser<NetworkDiagnosticsRequestParser, NullRevertible, NullData>("peform_network_diagnostics");
            RegisterParser<ConnectDevicePlatformCodeInfoParser, NullRevertible, NullData>("migration_code");
            RegisterParser<ConnectDevicePlatformCodeValidationResponseParser, ConnectDeviceCodeValidationResponse, ConnectDeviceCodeValidationResponseData>("migration_info");
            RegisterParser<BattleThreeOnThreeParser, NullRevertible, NullData>("battle3on3");

            RegisterParser<EventBossBattleParser, NullRevertible, NullData>("battle_event_boss_battle");
            RegisterParser<GuildBoardParser, NullRevertible, NullData>("guild_board");
        }

        /// <summary>
        /// Maps each failure type to a flow. Maintenance and client update switch screens and clean
        /// state, arena maintenance only shows its own screen, and the remaining types show an
        /// alert whose button reloads the game.
        /// </summary>
        void OnRequestFail(HTTPRequest.ErrorType errorType, string errorMessage)
        {
            switch (errorType)
            {
                case HTTPRequest.ErrorType.Maintenance:
                    // Returning here stops repeated maintenance failures from closing popups and
                    // re-showing the maintenance screen while it is already up.
                    if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Maintenance)
                        return;
                    PopupManager.Instance.CloseAllPopups();
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Maintenance, null, () =>
                    {
                        // CleanAll must come before the timer reset, because CleanAll removes
                        // every timer and would remove the maintenance timer too. A reported
                        // MaintenanceTimeLeftSec of 0 or less falls back to 600, while 120 stays
                        // 120.
                        CleanAll();
                        Timer.ResetTimer(Questland.TimerType.Maintenance, HTTPRequest.MaintenanceTimeLeftSec > 0 ? HTTPRequest.MaintenanceTimeLeftSec : 600);
                    }, true);
                    break;
                case HTTPRequest.ErrorType.ClientUpdateRequired:
                    PopupManager.Instance.CloseAllPopups();
                    // No reload follows here: the client update screen is shown with CleanAll as
                    // its callback.
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ClientUpdate, null, CleanAll, true); 
                    break;
                case HTTPRequest.ErrorType.ArenaMaintenance:
                    // Arena maintenance leaves popups, request queues and timers untouched.
                    GameMaster.Switcher.ShowArenaMaitenance();
                    break;
                case HTTPRequest.ErrorType.DeviceChanged:
                    // Device change and too many retries use fixed lexicon texts. Every other type
                    // goes through the ErrorType overload, which picks its texts from the type and
                    // errorMessage.
                    ShowAlertAndReload(Lexicon.GetByTextTag("T_DEVICE_CHANGED"),
                        Lexicon.GetByTextTag("I_DEVICE_CHANGED_MSG"),
                        Lexicon.GetByTextTag("B_RELOAD"));
                    break;
                case HTTPRequest.ErrorType.TooManyRetries:
                    ShowAlertAndReload(
                        Lexicon.GetByTextTag("T_CONNECTION_PROBLEM"),
                        Lexicon.GetByTextTag("I_CHECK_NETWORK_SETTINGS"),
                        Lexicon.GetByTextTag("B_RELOAD"));
                    break;
                default:
                    ShowAlertAndReload(errorType, errorMessage);
                    break;
            }
        }



        /// <summary>
        /// Declared with new, so it hides any OnDataReset on the base class. CleanAll raises this
        /// static event first, before any queue or GUI cleanup.
        /// </summary>
        public new static event Action OnDataReset;
        /// <summary>
        /// Set by GameReload on the main thread and cleared only by the loading screen callback in
        /// ReloadInternal; while it is true, further GameReload calls return at once.
        /// </summary>
        public static bool IsReloading { get; private set; }


        /// <summary>
        /// Resets client state after a reload, maintenance or client update. It notifies
        /// subscribers, drops delayed and queued requests, clears the resource update callback and
        /// stops the tutorial. It then unblocks events, screen switching and input, clears GUI
        /// elements, removes every timer and clears the bank waiting flag.
        /// </summary>
        private static void CleanAll()
        {
            if (OnDataReset != null)
                OnDataReset();

            HTTPProtocol.ClearDelayedRequests();
            GameMaster.Network.ClearRequestQueue();
            ResourceLoader.SetOnUpdateDataFinished(null);
            QLTutorialManager.BreakTutorial();
            GameMaster.Events.Unblock();
            
            if (GameMaster.Switcher != null)
            {
                GameMaster.Switcher.UnlockScreenSwitching();
            }
            GameMaster.CleanGUIElements();
            Timer.RemoveAllTimers();
            QLBankPanelBehaviour.IsWaitingForResponse = false;
            InputBlocker.UnblockAll(UUIBlockerType.Input);
        }


        /// <summary>
        /// Detaches OnResponseReceived, which Update attached, but only when the GameMaster
        /// instance exists and Resources is set; as a finalizer it runs on the garbage collector's
        /// finalizer thread.
        /// </summary>
        ~NetworkManager()
        {
            if (GameMaster.IsInstanceCreated() == true && GameMaster.Resources != null)
            {
                GameMaster.Resources.OnHTTPResponse -= OnResponseReceived;
            }
        }

        /// <summary>
        /// CommunicationError shows the raw errorMessage with a retry button; every other type
        /// wraps errorMessage in the server error message with a reload button. Either button ends
        /// in ReloadInternal through the string overload.
        /// </summary>
        public static void ShowAlertAndReload(HTTPRequest.ErrorType errorType, string errorMessage)
        {
            string title;
            string message;
            string button;

            switch (errorType)
            {
                case HTTPRequest.ErrorType.CommunicationError:
                    title = Lexicon.Get(LexiconTags.T_COMMUNICTION_ERROR);
                    message = errorMessage;
                    button = Lexicon.Get(LexiconTags.B_RETRY);
                    break;
                default:
                    title = Lexicon.Get(LexiconTags.T_SERVER_ERROR);
                    message = Lexicon.Get(LexiconTags.I_SERVER_ERROR_MESSAGE, errorMessage);
                    button = Lexicon.Get(LexiconTags.B_RELOAD);
                break;
            }

            ShowAlertAndReload(title, message, button);

        }
        /// <summary>
        /// The alert is added only after GameReload has cleaned up and waited its delay, and its
        /// button calls ReloadInternal. If a reload is already running, GameReload returns and no
        /// alert appears.
        /// </summary>
        public static void ShowAlertAndReload(string title, string message, string button)
        {
            GameReload(() =>
            {
                GameMaster.Alerts.AddAlert(title, message, button, (a) => ReloadInternal(), null);
            });
        }
        /// <summary>
        /// Reloads without an alert: the loading screen is shown once cleanup and the one-second
        /// delay are done.
        /// </summary>
        public static void Reload()
        {
            GameReload(ReloadInternal);
        }

        /// <summary>
        /// ResumeCleaning runs before the loading screen is shown; that screen's callback clears
        /// IsReloading, which lets later GameReload calls through again.
        /// </summary>
        private static void ReloadInternal()
        {
            ResourceLoader.ResumeCleaning();                        
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Loading, null, () => IsReloading = false, true);
        }

        private static void GameReload(Action onReload)
        {
            // Returns when a reload is already in progress or no GameMaster exists, logging both
            // conditions.
            if (IsReloading || GameMaster.IsInstanceCreated() == false)
            {
                GLog.Stat("Game won't reload", IsReloading, GameMaster.IsInstanceCreated() == false);
                return;
            }

            GLog.Info("Trying to reload game");
            // These clearing steps run before the thread check, so a call from a worker thread
            // runs them there and again when the dispatched call runs on the main thread.
            HTTPProtocol.ClearDelayedRequests();
            if (GameMaster.Network != null)
            {
                GameMaster.Network.ClearRequestQueue();
            }

            if (GameMaster.Switcher != null)
            {
                GameMaster.Switcher.CancelScreenChange();
            }

            // The cached hero render texture is dropped on every call that passes the guard,
            // before the thread switch.
            HeroRenderGetter.ClearCachedRenderTexture();
            // IsReloading and all screen and popup work below happen only on the main thread;
            // off-thread calls re-enter through Dispatcher.InvokeAsync with the same onReload.
            if (Dispatcher.IsMainThread == false)
            {
                Dispatcher.InvokeAsync(() => GameReload(onReload));
                return;
            }

            // From here on, any further GameReload call returns at the guard until
            // ReloadInternal's loading screen finishes.
            IsReloading = true;

            if (PopupManager.Instance != null)
            {
                PopupManager.Instance.CloseAllPopups();
            }

            // Screens are destroyed only when the ForceClearScreensOnReload flag is set and a
            // switcher exists.
            if (GameMaster.Flags.ForceClearScreensOnReload && GameMaster.Switcher != null)
            {
                GameMaster.Switcher.DestroyAllScreens();
            }

            // Runs CleanAll, then schedules onReload as a job one second later, for the reason the
            // comments inside give. A null onReload only logs a warning and schedules nothing.
            Action postCleanAll = () =>
            {
                CleanAll();

                if (onReload == null)
                {
                    Log.Message(MessageType.Warning, "no action on game reload");
                    return;
                }
                //download resources displays DownloadResourcesProgress popups
                //this popups are somwhere in system layer and they are closing my the PopupManager.Instance.CloseAllPopups() method. 
                //To fix this problem,, I added timeout instead of calling download method immediately
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1, () => onReload()));
            };

            // With no switcher yet, cleanup runs at once without any screen change.
            if (GameMaster.Switcher == null)
            {
                postCleanAll();
                GLog.Warning("GameMaster.Switcher was null in game reload, it wasn't create yet");
                return;
            }

            // If the empty screen is already current, cleanup runs directly; otherwise the empty
            // screen is shown with postCleanAll as its callback.
            if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Empty)
            {
                postCleanAll();
            }
            else
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty, null, postCleanAll, true);
            }
        }

        static void OnAllRequestsCompleted()
        {
            // Registered in the constructor: when the base manager reports all requests completed,
            // the hero's partial data is updated.
            GameMaster.Hero.UpdatePartialData();
        }

        public bool IsUsingConnectivity()
        {
            // True while an API request is in progress, resources are downloading, or static data
            // is downloading.
            return IsRequestInProgress() || GameMaster.Resources.IsDownloading() || GameMaster.World.StaticData.IsDownloading;
        }


        // latest information is the most recent one
        static void SaveInfoIfMoreImporntat(ref HTTPResponseInfo latest, HTTPResponseInfo current)
        {
            // Keeps whichever info has the greater Timestamp. A null current is ignored, and an
            // equal Timestamp keeps the stored one.
            if (current == null)                    return;
            if (latest == null)                     { latest = current; return; }
            if (current.Timestamp > latest.Timestamp)     latest = current;
        }

        public HTTPResponseInfo GetLastNetworkProblem()
        {
            // Starts from null and offers three sources in order. For example, API info at 5,
            // static data at 3 and remote info at 5 return the API info: 3 is older and the equal
            // 5 does not replace it. The result is null when all three are null, and it is the
            // latest response whatever its HTTP code.
            HTTPResponseInfo result = null;
            SaveInfoIfMoreImporntat(ref result, LastApiResponse);
            SaveInfoIfMoreImporntat(ref result, GameMaster.World.StaticData.LastResponseInfo);
            SaveInfoIfMoreImporntat(ref result, _remoteProviderReponse);
            return result;
        }


        

        void OnResponseReceived(HTTPResponseInfo info)
        {
            // you get more than one HTTP response per communication (which is intented for smooth user experience)
            // but in such cases we want to act based on the LAST - latest response

            if (info != null)
            {
                // Any code other than 200 resets network settings from that code and resolves the
                // content host again; once resolved, resources are set up again with the new CDN
                // URL and the platform graphic name.
                if (info.HTTPCode != 200)
                {
                    NetworkSettings.ResetFromCdn(info.HTTPCode);
                    NetworkSettings.ResolveContentHost(() =>
                    {
                        GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
                        
                        return;
                    });
                }

            }
            
            // Stored even when info is null, so a null event removes the remote response from
            // GetLastNetworkProblem's comparison.
            _remoteProviderReponse = info;
            Log.Message(MessageType.Info, "OnHTTPResponse received: " + (info != null ? info.ToString() : string.Empty));
        }

        public override void Update()
        {
            // After the base update, OnResponseReceived is subscribed on the first call only; the
            // finalizer removes it.
            base.Update();

            if(_isListeningForRemoteProviderResponses == true)
                return;

            // The flag is set with the subscription, so later Update calls return early and the
            // handler is never added twice.
            _isListeningForRemoteProviderResponses = true;
            GameMaster.Resources.OnHTTPResponse += OnResponseReceived;
        }

    }

}
