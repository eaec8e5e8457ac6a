/*
 * Holds the client's feature switches and tuning numbers as public fields whose defaults come from
 * their initializers, so any code holding the instance can read or overwrite them. Values that
 * differ by platform are kept in two ways: as separate Android and iOS fields, or through
 * PlatformFlag, which picks the entry for the running Device.Platform and falls back to a default.
 * Nothing in the class reads the flags itself. ToSring renders the whole object as JSON.
 */
namespace Questland
{
	using System.Collections.Generic;
	using Tornelia.Stone;
	using Tornelia.Stone.Utils;
	using Newtonsoft.Json;

	/// <summary>
	/// Every member has a usable value right after construction: each bool starts at its explicit
	/// true or at false when it has no initializer, the sets and arrays start empty, and the
	/// strings start empty or null.
	/// </summary>
	public class ClientFlags
	{
		/// <summary>
		/// The four screen sets are split by platform and by HD or SD. Being readonly, each set
		/// object stays the same for the life of the instance, and only its contents can change;
		/// each starts with no entries.
		/// </summary>
		public readonly HashSet<SceneSwitcher.GameplayScreen> KeepScreens_Android_HD = new HashSet<SceneSwitcher.GameplayScreen>();
		public readonly HashSet<SceneSwitcher.GameplayScreen> KeepScreens_Android_SD = new HashSet<SceneSwitcher.GameplayScreen>();
		public readonly HashSet<SceneSwitcher.GameplayScreen> KeepScreens_iOS_HD = new HashSet<SceneSwitcher.GameplayScreen>();
		public readonly HashSet<SceneSwitcher.GameplayScreen> KeepScreens_iOS_SD = new HashSet<SceneSwitcher.GameplayScreen>();

		/// <summary>
		/// Same rules as the screen sets, keyed by PopupType instead of by screen.
		/// </summary>
		public readonly HashSet<PopupType> KeepPopups_Android_HD = new HashSet<PopupType>();
		public readonly HashSet<PopupType> KeepPopups_Android_SD = new HashSet<PopupType>();
		public readonly HashSet<PopupType> KeepPopups_iOS_HD = new HashSet<PopupType>();
		public readonly HashSet<PopupType> KeepPopups_iOS_SD = new HashSet<PopupType>();

		public bool RegionSwitchingEnabled = true;
		public bool IsBattleEventRankingEnabled = true;

		public bool ClearResources_Android = true;
		public bool ClearResources_iOS = true;

		public bool ClearPopupsAndroid = true;
		public bool ClearPopupsiOS = true;

		public bool IsStoreLoggerEnabled = true;
		public bool IsAdsLoggerEnabled = true;

		/// <summary>
		/// These arrays are not readonly, so a caller may replace the whole array or edit single
		/// entries, and every holder of this instance sees the change.
		/// </summary>
		public int[] UnloadFrequencyIos = new[] { 1, 4, 7 };
		public int[] UnloadFrequencyAndroid = new[] { 4, 8, 11 };

		public bool NotEnoughResourcesPopupEnabled = true;

		public bool ServerTimestampSync = true;
		public double ServerTimestampSmoothingRate = 0.2;

		public int SecondsBetweenGuildMemberStatisticsRefresh = 60;

		public int SecondsBetweenGuildBossRefresh = 10;

		public bool UseWeakSpriteCache = true;
		public bool UseWeakAvatarCache = true;
		public bool UseWeakGuildBannerCache = true;

		public int MaxResourceCleanWaitTime = 5;

		/// <summary>
		/// The fallback is true, so any platform without its own entry reads true.
		/// </summary>
		public readonly PlatformFlag<bool> ShowDownloadPopup = new PlatformFlag<bool>(true);

		public bool SendPurchaseInfoInstantly = true;

		public int MaxErrorsPerSession = 30;

		public bool CacheNewItemsCount = true;

		public bool ShowGuildHouseBadge = true;

		public bool IsGameCenterRemindPopupEnabled = true;

		public bool IsWaitingForClean = true;

		public bool AddRandomParamToUrl = true;

		public bool RefreshTransaction = true;

		public bool UseWorkerOnStaticDataMismatch = true;

		public bool UseGuildBannerCache = true;

		public bool IsUsingDifferenceOfServerTimestamp = true;

		/// <summary>
		/// Starts as an empty string rather than null, as do PopupsToWarmUp and GameScreensToWarmUp
		/// below; LegalPackageInstallers has no initializer and so starts as null.
		/// </summary>
		public string ForcedWebRequestsApi = string.Empty;

		public int AssetsDownloadingMaxParallelJobs = 4;

		public int AssetsDownloadingMemoryBudget = 20971520;

		public string PopupsToWarmUp = string.Empty;

		public string GameScreensToWarmUp = string.Empty;

		public bool EventBossCameraAnimationEnabled = true;

		public bool StaticDataCrcCache = true;

		public int CleanOldFiles = 10;

		public int PaymentProductsRefreshMinutes = 10;

		public int SubscriptionGraphicID = 14237;

		public double MinSecondsOfVideoToWatch = 15;

		public int ChatMaxInput = 150;

		public int ChatMaxMessagesOnStartup = 25;

		/// <summary>
		/// Both this and SuggestedGuildCountries start as empty arrays rather than null, so a loop
		/// over them does nothing until values are assigned.
		/// </summary>
		public MissingGlyphInfo[] IgnoreMissingFontGlyphs = new MissingGlyphInfo[0];

		/// <summary>
		/// 5 * 60 evaluates to 300.
		/// </summary>
		public double SecondsBetweenTierRankingsReload = 5 * 60;

		public bool IsCheckingForTimeWhileWatchingVideoAds = true;

		public string[] SuggestedGuildCountries = new string[0];

		public float ChestButtonEnableDelay = 2.5f;
		
		public bool LoopGridLineSpacing = true;

		public bool IsBoostBadgeEnabled = true;
		public bool IsBoostingByPartsEnabled = true;
		public bool IsMergingToBoostedItemsEnabled = true;

		public bool UseNewPremiumShopThresholds = true;

		public bool NewRewardSystemWithIDs = true;

		public bool ShowChestTransformIntoPartsCheckbox = true;

		public bool IsUsingNewPartsUI = true;

		public int MissingEnemyDefaultId = 1486;

		public bool IsUsingNewBattleEventMultiplierCalculation = true;
		public bool IsUsingNewBattleEventMultiplierCalculationV2 = true;

		public bool ShowOnlineGuildMembers = true;

		public bool IsHapticEngineEnabledOnButtons = true;

		public bool OverLimitInventory = true;

		public bool IsUsingNewRateApp = true;

		public bool GuildShop = true;

		public bool UseGeneratedBattleEventTopPanel = true;

		public bool GuildShopUnlimitedTab = true;
		public bool ShowMessagesDeletedPopup = true;
		public bool UseFirebaseToken = true;
		public bool ChallengeCraftTutorialEnabled = true;
		public int SecondsBetweenUpdateHeroAnimation = 1;
		public bool WorldPanelGuildRankingWinnerFlags = true;

		public bool CollectionUpgradeX10 = true;
		public bool AreEventMultipliersOnHeroProfileEnabled = true;
		public bool ShowBoostArrowForAnyItems = true;
		public bool ShowMyGuildRankingPosition = true;
		public bool ShowGuildShopBadge = true;

		public bool UseFirebaseAnalytics = true;
		public int FirebaseAnalyticsMaxEventsPerSecond = 25;
		public int FirebaseAnalyticsMaxEventsQueueLength = 50;

		public bool HeroReversedSlots = true;

		public bool GuildNotifications = true;
		public bool ItemDetailsPart = true;

		public bool OrbEnhanceValue = true;

		public bool EarnGemsBadge = true;

		public bool EventChestCheck = true;

		public bool ForceClearScreensOnReload = true;

		public double SecondsBetweenQuestEventRankingsReload = 60;

		/// <summary>
		/// 12 * 60 * 60 evaluates to 43200, stored here as a float.
		/// </summary>
		public float QuestEventMinSecondsTillEndNewBadge = 12 * 60 * 60; //12h

		public bool BattleEventNotifications = true;

		public bool FlashRotatorWorldSwipe = true;

		/// <summary>
		/// From here on, most fields have no initializer: the bools start false,
		/// LegalPackageInstallers starts null and PrivacyPolicyCheck starts at the enum's zero
		/// value.
		/// </summary>
		public bool UseNetworkDiagnostics;
		public bool SendNetworkDiagnostics;
		public bool IsUsingPoolingSystem;
		public bool IsNotDeactivatedPopupInterfaceEnabled;
		public string LegalPackageInstallers;
		public bool IsVideoHackEnabled;
		public bool CheckForNegativeTimeDifference;
		public bool ReloadAppAfterWakeup;

		public bool ClearHeroPanelItems;
		public bool UseOptimizedUI;
		public PrivacyPolicyCheckType PrivacyPolicyCheck;
		public bool UseNewGuildRankingPanel;
		public bool HallOfFameGuildsRankingEnabled;
		public bool ShowFeaturedGearPlaceholders;
		public bool GuildDismissMasterButtonEnabled;
		public bool ItemDetailsSplitToPartsContainerEnabled;
		public bool ChestTransformIntoPartsCheckboxDefaultValue;

		public bool AskIfOpenPaidChestAfterFreeOne;
		public bool ChestKeyCurrency;
		public bool GuildBoard;
		public bool SendGiftButtonInPrivateMessages;
		public bool ChatDeletePrivateContactsEnabled;
		public bool BattleEventMilestonesEnabled;
		public bool IsNewRatePopupHaveEnabledXButton;
		public bool InitializeBadgeData;
		public bool ShowLocationLockedPopup;

		public bool UseNewExctrat;
		public bool SkipPassiveEffectsClearing;
		public bool ShowGuildShortcuts;
		public bool GuildShopV2;

		public bool UseAchievementsAndroid;
		public bool UseAchievementsIos;

		public bool QuestRequiredItemIcon;
		public bool QuestRequiredItemIconV2;
		public bool QuestEvents;
		public bool QuestEventRequiredItemIcon;
		public bool DropRates;
		public bool GuildBanners;
		public bool QuestEventRequirementIcon;
		public bool BattleEventShowSkip;
		public bool BattleEventShowNextStage;
		public bool FlashRotator;

		public bool LevelUpPopupUpgradeGearButton;

		public bool UseNameGenerator;

		/// <summary>
		/// Both fields start false and are set independently. Nothing in this class stops them from
		/// being true at the same time.
		/// </summary>
		public bool EnableBugReporter;
		public bool DisableBugReporter;

		/// <summary>
		/// This PlatformFlag is stored apart from ClearResources_Android and ClearResources_iOS, so
		/// setting one of them does not change the others.
		/// </summary>
		public readonly PlatformFlag<bool> ClearResources = new PlatformFlag<bool>(true);
		public readonly PlatformFlag<bool> CacheBattle = new PlatformFlag<bool>(true);
		/// <summary>
		/// Unlike the two flags above it, this one falls back to false.
		/// </summary>
		public readonly PlatformFlag<bool> UseBackUUI = new PlatformFlag<bool>(false);

		/// <summary>Seconds within which a second unforced clean is dropped.</summary>
		public float CleanMinTimeInterval = 10f;
		public double SecondsBetweenWorldScreenRankingReload = 60;
		/// <summary>How many levels below the newest battle event boss stay available.</summary>
		public int BattleEventMaxPastBosses = 5;
		/// <summary>Below this hero level auto combat is refused.</summary>
		public int MaxPlayerLevelForForcedAutoAttack;
		/// <summary>True refuses auto combat during a tutorial.</summary>
		public bool ForcedAutoAttackInTutorial;
		public bool SecondTutorialVersionEnabled;
		public bool AreBossesAndMultipliersEnabled = true;
		public bool ShowMilestoneReward = true;
		public bool UseEventChestsPreviews = true;
		public bool EnableLastActiveStatusOnQuestEventRanking;

		/// <summary>
		/// A value type that holds an optional per-platform table and a fallback value. Dictionary
		/// is a reference type, so once the table exists, copies of a flag share the same table. A
		/// flag made with default(PlatformFlag&lt;T&gt;) has a null table and default(T) as its
		/// fallback.
		/// </summary>
		public struct PlatformFlag<T>
		{
			/// <summary>
			/// JsonProperty marks these private fields for Newtonsoft.Json so they are read and
			/// written with the flag.
			/// </summary>
			[JsonProperty]
			private Dictionary<Platform, T> _values;

			[JsonProperty]
			private readonly T _default;

			/// <summary>
			/// The constructor sets both fields. Get and Set still handle a null table, which is
			/// what a flag made any other way has.
			/// </summary>
			public PlatformFlag(T defaultValue)
			{
				_default = defaultValue;
				_values = new Dictionary<Platform, T>();
			}

			/// <summary>
			/// Reads Device.Platform on every call. If there is no table, or no entry for that
			/// platform, it returns the fallback. For example, a flag built with true and then
			/// given Set(false, X) returns false on platform X and true everywhere else.
			/// </summary>
			public T Get()
			{
				if (_values == null)
				{
					return _default;
				}

				T result;
				return _values.TryGetValue(Device.Platform, out result) ? result : _default;
			}

			/// <summary>
			/// Creates the table on first use, then adds or overwrites the entry, so a second Set
			/// for the same platform replaces the first.
			/// </summary>
			public void Set(T value, Platform platform)
			{
				if (_values == null)
				{
					_values = new Dictionary<Platform, T>();
				}

				_values[platform] = value;
			}
		}
		/// <summary>
		/// Returns the whole instance as JSON through JsonHelper.Serialize.
		/// </summary>
		public string ToSring()
		{
			return JsonHelper.Serialize(this, true);
		}
	}
}
