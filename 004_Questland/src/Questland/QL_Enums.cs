/*
 * Declares the shared enums, string-constant tables and callback delegate types that other game
 * code passes around; nothing here holds state or runs logic. Each enum gets its numbers from
 * declaration order, so inserting or removing a member mid-list renumbers every member after it,
 * and any integer stored or sent elsewhere would then map to a different name. Obsolete members
 * therefore stay in their slots, which keeps later numbers fixed. Most enums give zero to Unknown
 * or None, so a default-initialized field reads as "not set"; a few, such as WatchAdType, ShipType
 * and PaletteColors, give zero to a real choice instead. Load and save delegate pairs share one
 * dictionary shape, so what one returns fits the other.
 */
using System;

namespace Questland
{
	/// <summary>
	/// Returns a two-level map, keyed first by one int and then by another, ending in long values.
	/// SaveChallengeCraftSave takes exactly this shape plus the same id, so a matching handler pair
	/// can round-trip one save per id.
	/// </summary>
	public delegate System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, long>> LoadChallengeCraftSave(int id);
	/// <summary>
	/// Single-level counterpart of the challenge-craft map, paired with SaveSubChallengeDelegate,
	/// which takes the same Dictionary&lt;int, long&gt; shape.
	/// </summary>
	public delegate System.Collections.Generic.Dictionary<int, long> LoadSubChallengeDelegate(int id);

	/// <summary>
	/// Unknown is 0, so an unset MailType field reads as Unknown; the others follow as 1 to 4, with
	/// Reward = 4.
	/// </summary>
	public enum MailType
	{
		Unknown = 0, 
		UserMessage, 
		PVPReport, 
		Newsletter, 
		Reward,
	}

	/// <summary>
	/// Blank lines do not affect numbering: Home through More are 1 to 6, and JungleSpin through
	/// Settings continue as 7 to 14.
	/// </summary>
	public enum MainMenuElement
	{
		Unknown = 0,

		Home,
		Hero,
		Campaign,
		Quests,
		Shop,
		More,

		JungleSpin, 
		SecretCode, 
		Community,
		Rankings, 
		DailyBonus, 
		MailBox, 
		Support, 
		Settings
	}

	/// <summary>
	/// Each member is a single bit (Debug 1 up to Command 64), so masks combine with |. For
	/// example, Warning | Error = 4 | 8 = 12, and (mask &amp; MessageType.Error) != 0 tests one
	/// bit. No member equals 0, so an empty mask has no name.
	/// </summary>
	[System.Flags]
	public enum MessageType
	{
		Debug = 1 << 0,
		Info = 1 << 1,
		Warning = 1 << 2,
		Error = 1 << 3,
		Assert = 1 << 4,
		Exception = 1 << 5,
		Command = 1 << 6,
		/// <summary>A broken scene set-up seen in the editor; the log reports it as an assert.</summary>
		Critical = Assert
	}

	/// <summary>
	/// These are const strings, so their text is built into every assembly that references them;
	/// changing a value means rebuilding all users. BATTLE_BOSS holds the same text as
	/// Sound.BATTLE_BOSS.
	/// </summary>
	public static class Music
	{
		public const string HOME = "home";
		public const string BATTLE = "battle";
		public const string BATTLE_BOSS = "battle_boss";

		public const string ARENA = "arena";
	}

	public enum NPCBackgroundTypes
	{
		Unknown = 0,
		City,
		Shop,
		Forge,
		Tavern
	}

	/// <summary>
	/// Implicit numbering runs from Blacksmith = 1 to Simon = 14, with group_B = 15.
	/// </summary>
	public enum NPCType
	{
		Unknown = 0,
		Blacksmith,
		Holger,
		Tara,
		MikeTenance,
		Goblin,
		Barnaby,
		ProsperusPaycash,
		Shadow,
		Weasel,
		Ylmerin,
		Octomage,
		ShadowCloud,
		Zuulaman,
		Simon,
		group_B,
		/// <summary>
		/// Declared last with an explicit value, this alias adds no new number and leaves group_B
		/// at 15; None and Unknown are both 0.
		/// </summary>
		None = Unknown
	}
	/// <summary>
	/// Supplies the MonoBehaviour for a new grid item; the Expanded variant also receives the
	/// parent Transform to create it under.
	/// </summary>
	public delegate UnityEngine.MonoBehaviour OnGridItemCreate();
	public delegate UnityEngine.MonoBehaviour OnGridItemCreateExpanded(UnityEngine.Transform parent);
	/// <summary>
	/// Item ids here are long, while both recipe-selection delegates use uint, so one handler
	/// method cannot serve both without converting the id.
	/// </summary>
	public delegate void OnItemSelected(long itemID);
	public delegate void OnPositionsSet();
	/// <summary>
	/// Has the same signature as RecipeSelected but is a distinct delegate type: a method converts
	/// to either one, but an instance of one cannot be assigned to the other.
	/// </summary>
	public delegate void OnQLExtractRecipeSelected(uint Id);
	public delegate void OnSortChanged(InventorySort sort);
	/// <summary>
	/// The item arrives as plain object, so a handler must cast it to the type it expects;
	/// slotIndex identifies which slot the behaviour fills.
	/// </summary>
	public delegate void OnUpdateGridItem(object item, UnityEngine.MonoBehaviour behaviour, int slotIndex);
	/// <summary>
	/// Button_Confirm is 0, so an unset field selects it rather than a neutral value. The numbers
	/// run Button_Confirm 0 through Button_Back 7, then Hero_Skin 8, Item_Quality 9 and
	/// Battle_Difficulty 10.
	/// </summary>
	public enum PaletteColors
	{
		Button_Confirm = 0,
		Button_Critical,
		Button_CallToAction,
		Button_Premium,
		Button_Navigation,

		Button_Normal,
		Button_Cancel,
		Button_Back,
		
		Hero_Skin,

		Item_Quality,
		Battle_Difficulty
	}

	/// <summary>
	/// None is implicitly 0, followed by White 1, Yellow 2 and Blue 3.
	/// </summary>
	public enum PetSkillEnhanceType
	{
		None,

		White,

		Yellow,

		Blue
	}

	/// <summary>
	/// The numbers follow position, for example Unknown 0, Battle 1 and Home 12. Adding members
	/// anywhere but the end shifts every value after them.
	/// </summary>
	[System.Serializable]
	public enum Place
	{
		Unknown = 0,
		Battle,
		City,
		Hero,
		Arena,
		Journey,
		ChestShop,
		Forge,
		ItemShop,
		BarberShop,
		Bank,
		Guild,

		Home,
		Mail,
		Spin,
		Tavern,
		Shop,
		BattleLocationStage,
		BattleLocationStage_Hard,
		BattleLocationStage_Hell,
		BattleLocationStage_Normal,
		ForgeExtract,
		ForgeMerge,
		ForgeSmelt,
		HeroCollections,
		HeroGear,
		HeroItems,
		HeroOrbs,
		HeroParts,
		TradeShop,
		TavernSpin,
		BarterShopBarrel,
		BarterShopStamp,
		BattleLocationStageLoot,
		BattleLocationStageLoot_Hard,
		BattleLocationStageLoot_Hell,
		BattleLocationStageLoot_Normal,
		ForgeDivide,
		HeroBonsues,
		HeroItemsGiftbox,
		HeroItemsLockbox,
		HeroItemsStew,
		HeroOrbsLevelUp,
		HeroWearOrbs,
		BattleLevelUp,
		DailyLogin,
		BattleEnergy,
		HeroItemsGiftboxOrbBag,
		HeroItemsGiftboxCraftbox,
		HeroItemsGiftboxPartbox,
		HeroItemsGiftboxGearbox,
		HeroItemsGiftboxUsablebox,
		ChestPremium,
		EventEnter,
		EventTrade,
		HeroItemsKeyparts,
		ForgeReforge,
		ChallengeBoss,
		EventBattle,
		ShopPremium,
		DailyTasks,
		ForgeCraftTokens,
		GuildJoin,
		GuildDonate,
		GuildTribute,
		GuildSendGift,

		/// <summary>
		/// EventChallengeCraft1 to EventChallengeCraft7 are consecutive (66 to 72), so number n
		/// maps to (Place)((int)Place.EventChallengeCraft1 + n - 1); for example, n = 3 gives 68.
		/// </summary>
		EventChallengeCraft1,
		EventChallengeCraft2,
		EventChallengeCraft3,
		EventChallengeCraft4,
		EventChallengeCraft5,
		EventChallengeCraft6,
		EventChallengeCraft7,

		EventSpend,
		EventSpendDaily,
		/// <summary>
		/// EventGroup1 to EventGroup10 are also consecutive, at 75 to 84.
		/// </summary>
		EventGroup1,
		EventGroup2,
		EventGroup3,
		EventGroup4,
		EventGroup5,
		EventGroup6,
		EventGroup7,
		EventGroup8,
		EventGroup9,
		EventGroup10,
		EventBossesList,

		BarterShopEvent,

		BattleEventMultipliers,
		BattleEventMilestones,
		BattleEventLoot,
		QuestEvents,
		HomeGetItem
	}

	/// <summary>
	/// Unsupported is 0, so an unset Platform field reads as Unsupported.
	/// </summary>
	public enum Platform
	{
		Unsupported = 0,
		iOS,
		Android
	}

	/// <summary>
	/// Numbering follows declaration order from None = 0; for example, QuestDetails is 1 and
	/// BattleVictory is 4.
	/// </summary>
	public enum PopupType
	{
		None = 0, 
		QuestDetails, 
		GuildJoinRequests, 
		GameCenterConnectRemindPopup, 
		BattleVictory, 
		BattleDefeat, 
		MaxInventory, 
		HeroInventory, 
		ItemComaprison, 
		ConfirmationPopup, 
		Alert, 
		EventBossListPopup, 
		ItemUpgrade, 
		DailyBonus, 
		RewardsListPopupSmall, 
		BattleStages, 
		BossChallengeDamage, 
		GuildCreate, 
		BattleStageInfo,
		EventGuildBossBattleResultPopup, 
		HeroProfile, 
		ShopSellFromInventoryPopup, 
		ItemDetailsSmall, 
		Glyph, 
		GlyphsViewer, 
		ShardMerge,
		Info, 
		PauseBattle, 
		BattleVictoryAuto, 
		ItemCombinedEffects, 
		GlyphSwap, 
		GuildRemoveMembers, 
		MailMessage, 
		GlyphUpgrade, 
		ExtractRecipes, 
		LevelUp, 
		ItemBoost, 
		GuildPreview, 
		BuyUsableItem, 
		BuyPackage, 
		BuyMoreItems, 
		NotEnoughResourcesPopup, 
		OrbDetails, 
		OrbDock, 
		EventRanking, 
		NameingRules, 
		MonthlyCardBought, 
		QmarkDescription, 
		StarterPack, 
		SetttingsPopup, 
		ItemUsableDetails, 
		GearsPreviewPopup, 
		Community, 
		GuildPromoteMembers, 
		FeatureUnlock, 
		InfoNews, 
		LocationDialoguePopup, 
		BattleLogNew, 
		BossChallengeRank, 
		WatchAds,
		PvpBattleHistory, 
		PvpLeagueRewards, 
		CollectionSlotUpgrade, 
		Languages, 
		NotEnoughGems, 
		HeroInventoryWithFilter, 
		ItemFilterSelectionPopup, 
		EnergyPopup, 
		ClaimRewards, 
		PvpLeaguePromotionInfoPopup, 
		DownloadAlert, 
		HeroChoice, 
		PrivacyPolicyAccept, 
		AccountManagement, 
		ExpandStorage, 
		CollectionChooseGear, 
		JungleSpin, 
		News, 
		CompareItems, 
		BattleLog, 
		EventRankingNew, 
		PassiveToolTip, 
		RewardsListPopup, 
		AppReview, 
		NotEnoughFightPoints, 
		DeviceLinking, 
		GuildChangeRank, 
		GuildFlagSelect, 
		BannerEditor, 
		Chat, 
		ChatPrivate, 
		GuildInfoChat, 
		EventLocationPopup, 
		TierRewardsInfo, 
		ChooseGiftPopup, 
		SendGiftPopup, 
		Perks, 
		GuildStatPopup, 
		FeaturedItemsPopup, 
		EventBossPopup, 
		EventBossVictory, 
		EventBossDefeat, 
		GuildRankingReward, 
		MultiplierLinks, 
		ConfirmUpgradePopup, 
		PetSkillsHoldPopup, 
		BattleEventMilestonesPopup, 
		AppReviewV2, 
		GuildShopLogPopup,
		LocationLockedPopup, 
		Pet, 
		GuildSendNotification, 
		EventBattleDefeat, 
		EarnGems, 
		MiniEventMilestones,

		PetConfigSelection, 
		PetSkillUpgrade, 
		PetEvolve, 
		BattleEnemyDescription,
		BattleLogLegacy,
		BattleLogPopup,
		BattleLogPopupMk1,
		ChampionshipsRewards,
		FindThemAll,
		GlyphTransmutation,
		IntensityInfo,
		NewBattleLog,
		QLBattleLog,
		QLBattleLogAdvanced,
		QuestCriterium,
		RepeatableBattle,
		RepeatableBattleTest,
		Talent,
		TalentSkillsHoldPopup,
		TalentsLootTiers,
		/// <summary>
		/// Declared last, this alias gives Unknown the value 0 without shifting TalentsLootTiers or
		/// any other member.
		/// </summary>
		Unknown = None
	}

	public enum PrivacyPolicyCheckType
	{
		None = 0,
		UserCanAccept,
		UserMustAccept,
	}

	public enum PvpModeType
	{
		Unknown = 0,
		League,
		WinStreak,
		Unranked,
	}
	/// <summary>
	/// Each badge query comes in two forms. The synchronous form returns its value directly; the
	/// Async form returns void and hands the result to the onResult callback, so the caller has
	/// nothing to read when the call returns. QLBadgeNewText exists only in the synchronous form.
	/// </summary>
	public delegate int QLBadgeCounter();
	public delegate void QLBadgeCounterAsync(System.Action<int> onResult);
	public delegate bool QLBadgeDone();
	public delegate void QLBadgeDoneAsync(System.Action<bool> onResult);
	public delegate bool QLBadgeExclemationMark();
	public delegate void QLBadgeExclemationMarkAsync(System.Action<bool> onResult);
	public delegate bool QLBadgeNewText();
	public enum QLBattleLogIconType
	{
		Unknown = 0, 
		Attack, 
		Heal, 
		FireBall, 
		Blizzard, 
		Spell
	}

	public enum QLButtonColor
	{
		Unknown = 0,

		Blue,
		Green,
		Red,
		GoldBlue,
		Grey,
		WarmWhite,
		Sand,
		Yellow,
		GreenSpecialOffer,
		OrderBox
	}

	public enum QLButtonContentType
	{
		Unknown = 0,

		Normal,

		TitleIconPrice,
		Icon,

		TextIcon,
		IconText,
		TitleIconPriceIconPrice,

		TitleTemplateIconPrice,
	}

	public enum QLButtonState
	{
		Normal,
		Clicked
	}
	/// <summary>
	/// Callers reach these operations only through this interface, which has no state.
	/// GetUnreadMessagesCount returns an int synchronously, unlike the callback-based badge
	/// delegates.
	/// </summary>
	public interface QLHelpshiftAPI
	{
		void Initialize();

		void ShowFAQ();

		void ShowFAQSection(string sectionId);

		int GetUnreadMessagesCount();

		void Refresh();
	}

	public enum QLTextIconType
	{
		Unknown = 0,
		Gems,
		Gold,
		Energy,
		SpinToken,
		EnergyStew,
		Stamina,
		Ethernium,
		Experience,
		Timer,
		Arrow,
		Star,
		Scroll1,
		Scroll2,
		ReforgeCurrency,
		Yes,
		No,
		Powder,
		ExtractCurrency,
		ArrowRight,
		WearableSet,
		Play,
		Sword,
		ArenaTicket,
		Reward,
		Skull,
		BattleEventEnergy,
		BattleEventAutoCurrency,
		GuildExp,
		Fame,
		BossTicket,
		MageTicket,
		WarriorTicket,
		Collection1,
		Collection2,
		ScondaryCollectionIcon,
		TertiaryCollectionIcon
	}
	/// <summary>
	/// None is the implicit 0, so an unset field names no stat.
	/// </summary>
	public enum QLTextStatType
	{
		None,

		Magic,
		Health,
		Attack,
		Defence
	}

	public enum QmarkType
	{
		Unknown = 0,

		ScreenBankInvest,
		ScreenBankMonthly,
		ScreenBankPassive,
		ScreenChestsPanel,
		ScreenCollection,
		ScreenForgeCraft,
		ScreenForgeDivide,
		ScreenForgeExtract,
		ScreenForgeSmelt,
		ScreenInbox,
		ScreenDocks,
		ScreenPartsList,
		ScreenQuestsDaily,
		ScreenQuestsEarnGems,
		ScreenQuestsQuests,
		ScreenShopNormal,
		ScreenShopPremium,
		PopupStageList,
		ScreenTavernSpin,
		ScreenTavern,
		PopupDailyLoginRewards,
		PopupItemBoost,
		PopupItemPopup,
		PopupItemSwap,
		PopupItemUpgrade,
		PopupOrbEnhance,
		PopupOrbPopup,
		PopupOrbSwap,
		PopupOrbUpgrade,
		PopupVipStatusList,
		EventChestBuy,
		EventCraft,
		EventFirstIap_OBSOLETE,
		EventNoobweek,
		EventShopSale,
		EventSpendPremium,
		EventSpendPremiumDaily,
		EventSpinBuy,
		EventRanking,
		EventTopup,
		EventTopupDaily,
		PopupCombinedEffects,
		ScreenBarbershop,
		EventStarterPack,
		PopupRankings,
		EventNormalChest,
		EventTavernSpin,
		EventBattleLoot,
		ScreenHeroProfile,
		PopupGearsPreview,
		League,
		BarterShopJourney,
		BarterShopEvent,
		BarterShopPVP,
		BarterShopDailyTask,

		ScreenReforge,

		PvpLeague,

		BossChallenge,
	}
	public enum QuestType
	{
		Unknown = 0, 
		DailyTask, 
		Quest, 
		Goal,
		Event
	}

	/// <summary>
	/// None is 0, so an unset field selects none of the three request APIs.
	/// </summary>
	public enum QuestlandWebRequestApi
	{
		None,

		Unity,

		DotNet,

		BestHTTP,
	}

	/// <summary>
	/// Numbering runs from Unknown 0 to ChallengeBossRanking 7.
	/// </summary>
	public enum RankingType
	{
		Unknown = 0,

		Power,
		HeroPower,
		SecretCode,
		BossChallengeDamageRanking,
		GlobalBossChallenge,
		GuildsEventBattleRanking,
		// The challenge boss's ranking within the hero's league.
		ChallengeBossRanking,

		/// <summary>
		/// Count is 8, the number of members declared before it, including Unknown. Adding a
		/// ranking above it raises Count by one.
		/// </summary>
		Count,
	}
	public delegate void RecipeSelected(uint id);
	/// <summary>
	/// Returns void; the finished render is reported through onRenderFinished rather than by a
	/// return value.
	/// </summary>
	public delegate void RenderBannerDelegate(CustomRenderSettings settings, System.Collections.Generic.List<TextureGraphic> textureGraphics, GeneratedDelegate onRenderFinished);
	/// <summary>
	/// The nested class is reached as RequestTags.Coupon.Type and RequestTags.Coupon.Count; all
	/// values are const strings.
	/// </summary>
	public static class RequestTags 
	{
		public const string Gold = "gold";

		public static class Coupon
		{
			public const string Type = "type";
			public const string Count = "count";
		}
	}
	/// <summary>
	/// Pending is 0, so a newly created status field reads as Pending until it is set. Finished,
	/// Failed and Canceled are 2, 3 and 4.
	/// </summary>
	public enum ResourceJobStatus
	{
		Pending, 
		Running, 
		Finished, 
		Failed, 
		Canceled
	}

	public enum RewardOrigin
	{
		Unknown = 0,
		Autobattle, 
		Boss, 
		Chest, 
		Extract, 
		Giftbox,
		LevelUp, 
		Lockbox, 
		Merge, 
		Parts, 
		PremiumShop, 
		Renew, 
		Smelt, 
		Spin, 
		Usable, 
		Console, 
		TavernEnergy, 
		SecretCode, 
		StageStars, 
		ChallengeCraft, 
		UniversalChest, 
		BossChallenge, 
		GuildDonate, 
		GuildTribute, 
		BossGuild, 
		Shop, 
		GuildShop, 
		Milestone,
	}
	/// <summary>
	/// Takes the same nested-dictionary shape that LoadChallengeCraftSave returns for the same id.
	/// </summary>
	public delegate bool SaveChallengeCraftSave(int id, System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, long>> save);
	public delegate bool SaveSubChallengeDelegate(int id, System.Collections.Generic.Dictionary<int, long> save);
	public enum SecretCodeResponseStatus
	{
		Unknown = 0,
		Ok,
		Fail,
		AlreadyUsed
	}

	/// <summary>
	/// MyCode is 0, so an unset field means MyCode; there is no neutral member.
	/// </summary>
	public enum SecretCodeType
	{
		MyCode, 
		OtherCode
	}

	/// <summary>
	/// Boat is 0 and is the default value; the values run up to GhostShip = 10.
	/// </summary>
	public enum ShipType
	{
		Boat, 
		Raft, 
		Weidling, 
		Sloop, 
		Drakkar, 
		Galley, 
		Trireme, 
		Ketch, 
		Galleon, 
		Tallship, 
		GhostShip
	}

	public enum ShopType
	{
		Unknown = 0,
		Item,
		/// <summary>
		/// The obsolete member keeps value 2, so Premium stays 3; referencing it gives a compiler
		/// warning, not an error.
		/// </summary>
		[System.Obsolete("Unused")]
		Secret__UNUSED,
		Premium
	}

	public enum SkillTemporaryEffectType
	{
		None,
		Dodge,
		Heal,
		DamageIncrease,
		SkillIncrease,
		AOECritIncrease,
		Ressurect,
		Stun,
	}
	/// <summary>
	/// Wearable 1, Orb 2, Part 3, Item 4 and Pet 5; blank lines do not change the numbering.
	/// </summary>
	public enum SortItemsCategory
	{
		Unknown = 0,
		Wearable,

		Orb,

		Part, 

		Item,

		Pet,
	}

	/// <summary>
	/// The same const-string rule as Music applies here: values are built into each referencing
	/// assembly.
	/// </summary>
	public static class Sound
	{
		public const string ARENA_FIGHT_CROWD_LOOP = "arena_fight_crowd_loop";
		public const string ARENA_FIGHT_WON = "arena_fight_won";
		public const string ARENA_FIGHT_INTRO = "arena_fight_intro";
		public const string ARENA_FIGHT_LOST = "arena_fight_lost";

		public const string BATTLE_BOSS = "battle_boss";
		public const string BANK_COLLECT_GOLD = "bank_collect_gold";
		public const string BATTLE_LOST = "battle_lost";
		public const string BATTLE_WON = "battle_won";
		public const string BATTLE_TEXT_FIGHT = "battle_text_fight";
		public const string BUTTON_TAP_V2 = "button_tap_v2";
		public const string BUTTON_TAP = "button_tap";
		public const string ENTER_BANK = "enter_bank";
		public const string BATTLE_START = "battle_start";
		public const string COLLECTION_UPGRADE_START = "collection_upgrade_start";
		public const string COLLECTION_UPGRADE_LOOP = "collection_upgrade_loop";
		public const string COLLECTION_UPGRADE_END_POSITIVE = "collection_upgrade_end_positive";
		public const string COLLECTION_UPGRADE_END_NEGATIVE = "collection_upgrade_end_negative";
		public const string ENTER_BARBER = "enter_barber";
		public const string ENTER_CITY = "enter_city";
		public const string ENTER_DOCKS = "enter_docks";
		public const string CHEST_SLOW_DOWN_LONG = "chest_slow_down_long";
		public const string CHEST_SLOW_DOWN_SHORT = "chest_slow_down_short";
		public const string CHEST_LOOP = "chest_loop";
		public const string CHEST_START = "chest_start";
		public const string CHEST_REWARD = "chest_reward";
		public const string CHEST_CLICK = "chest_click";
		public const string DIALOG_APPEAR = "dialog_appear";
		public const string DIALOG_PRINT_TEXT = "dialog_print_text";
		public const string ENEMY_BLOCK = "enemy_block";
		public const string ENTER_FORGE = "enter_forge";
		public const string ENTER_SHOP = "enter_shop";
		public const string ENTER_HOME = "enter_home";
		public const string ENTER_TAVERN = "enter_tavern";
		public const string EXTRACT_FINISH = "extract_finish";
		public const string EXTRACT_MAGIC_POWDER = "extract_magic_powder";
		public const string FEATURE_UNLOCK_APPEAR = "feature_unlock_appear";
		public const string HERO_EQUIP_ARMOR = "hero_equip_armor";
		public const string HERO_UPGRADE_GEAR = "hero_upgrade_gear";
		public const string HERO_ATTACK_MOAN = "hero_attack_moan";
		public const string HERO_DEFENSE = "hero_defense";
		public const string HERO_GET_HIT = "hero_get_hit";
		public const string HERO_ATTACK = "hero_attack";
		public const string HERO_CRITICAL_ATTACK = "hero_critical_attack";
		public const string HERO_GET_HIT_FEMALE = "hero_get_hit_female";
		public const string JOURNEY_START = "journey_start";
		public const string ITEM_UPGRADE = "item_upgrade";
		public const string JOURNEY_END = "journey_end";
		public const string SPLASH = "splash";
		public const string LEVEL_UP = "level_up";
		public const string NPC_FORGE_ENTER = "npc_forge_enter";
		public const string NPC_SHOP_ENTER = "npc_shop_enter";
		public const string NPC_BANK_ENTER = "npc_bank_enter";
		public const string SHOP_BUY = "shop_buy";
		public const string SPELL_BLIZZARD = "spell_blizzard";
		public const string SPELL_FIREBALL = "spell_fireball";
		public const string SPELL_HEAL = "spell_heal";
		public const string STAGE_STARS_BAR = "stage_stars_bar";
		public const string VICTORY_POPUP_APPEAR = "victory_popup_appear";
		public const string QUEST_READ_NEW = "quest_read_new";
		public const string VICTORY_POPUP_ITEM_APPEAR = "victory_popup_item_appear";
		public const string REWARD_APPEAR = "reward_appear";
		public const string REWARD_DISAPPEAR = "reward_disappear";
		public const string NPC_HOLGER_ANGRY = "npc_holger_angry";
		public const string NPC_HOLGER_HAPPY = "npc_holger_happy";
		public const string NPC_HOLGER_SAD = "npc_holger_sad";
		public const string NPC_HOLGER_NEUTRAL = "npc_holger_neutral";
		public const string NPC_HOLGER_SUPRISED = "npc_holger_suprised";
		public const string NPC_TARA_SUPRISED = "npc_tara_suprised";
		public const string NPC_TARA_NEUTRAL = "npc_tara_neutral";
		public const string NPC_TARA_SAD = "npc_tara_sad";
		public const string NPC_TARA_HAPPY = "npc_tara_happy";
		public const string NPC_TARA_ANGRY = "npc_tara_angry";
		public const string ORB_ENHANCE_CLICK_ENHANCE = "orb_enhance_click_enhance";
		public const string ORB_ENHANCE_CLICK_SMALL = "orb_enhance_click_small";
		public const string ORB_UPGRADE_END = "orb_upgrade_end";
		public const string ORB_UPGRADE_LOOP = "orb_upgrade_loop";
		public const string ORB_UPGRADE_START = "orb_upgrade_start";
		public const string REFORGE_CLICK = "reforge_click";
		public const string REFORGE_CLICK_2 = "reforge_click_2";
		public const string REFORGE_RESULT_NEGATIVE = "reforge_result_negative";
		public const string REFORGE_RESULT_POSITIVE = "reforge_result_positive";
		public const string SPIN_END = "spin_end";
		public const string SPIN_LOOP = "spin_loop";
		public const string SPIN_START = "spin_start";
	}

	/// <summary>
	/// Event1 to Event5 hold 5 to 9 and follow Jungle = 4 directly.
	/// </summary>
	public enum SpinType
	{
		Unknown = 0,
		Normal, 
		Event,
		Tavern,
		Jungle,
		Event1, 
		Event2, 
		Event3, 
		Event4, 
		Event5
	}

	public enum StatOriginType
	{
		Unknown = 0,
		Base,
		Upgrade,
		Orbs,
		Bonus,
		Reforge,
		Collection,
	}
	public delegate void StateTransitionCallback();
	public enum SubeventFlowType
	{
		Unknown = 0,
		Ranking,

		Milestone,
	}

	public enum SubeventType
	{
		Unknown = 0,
		SpendPremium, 
		TopupPremium, 
		SpendPremiumDaily, 
		TopupPremiumDaily,
		Trade, 
		/// <summary>
		/// The three obsolete members keep 6, 7 and 8, so NoobWeek stays 9.
		/// </summary>
		[System.Obsolete("OBSOLETE")]
		SpinBuy_OBSOLETE, 
		[System.Obsolete("OBSOLETE")]
		ChestBuyGolden_OBSOLETE, 
		[System.Obsolete("OBSOLETE")]
		ChestBuyEvent_OBSOLETE, 
		NoobWeek,
		/// <summary>
		/// The explicit 11 skips 10, which has no name; the members after it continue 12, 13 and so
		/// on.
		/// </summary>
		ShopSale = 11,

		BattleLoot,
		BattleExperience,
		BattleItemUpgradeCurrency,
		BattleGold,

		NewShopProducts, 
		ChallengeCraft, 
		ShoppingMall,

		/// <summary>
		/// Chest1 to Chest5 are 19 to 23 and Spin1 to Spin5 are 24 to 28, but Chest6 to Chest10
		/// resume at 29 to 33. Chest numbers past 5 therefore cannot be reached by adding to
		/// Chest1.
		/// </summary>
		Chest1,
		Chest2,
		Chest3,
		Chest4,
		Chest5,

		Spin1,
		Spin2,
		Spin3,
		Spin4,
		Spin5,

		Chest6, 
		Chest7, 
		Chest8, 
		Chest9, 
		Chest10,
		TalentsLoot,
		/// <summary>
		/// None and none differ only in case and are both 0. Enum.Parse with ignoreCase matches
		/// either spelling to the same value.
		/// </summary>
		None = Unknown,
		none = Unknown
	}
	public enum SubscriptionType
	{
		Unknown = 0,
		Basic,
		/// <summary>
		/// Count is 2, the number of members before it.
		/// </summary>
		Count
	}

	/// <summary>
	/// Never is 0, so an unset field means no spawn moment.
	/// </summary>
	public enum TemplateSpawnerMoment
	{
		Never = 0,
		Awake, 
		Start,
	}
	public enum TextPosition
	{
		Top = 0,
		Bottom,
	}

	public enum TimerFormat
	{ 
		Stopper, 
		Clock, 
		TimeWithSymbols 
	}

	/// <summary>
	/// Numbering runs from None = 0; obsolete members keep their slots, so every later value stays
	/// fixed.
	/// </summary>
	public enum TimerType
	{
		None = 0, 
		ChatUpdate, 
		Arena, 
		JourneyMission, 
		JourneyReload, 
		HeroEnergy, 
		BattleFight, 
		ShopReload, 
		ItemUpgrade, 
		ShipRent, 
		BossFightAvailable, 
		ChestGold, 
		ChestSilver, 
		ChestBronze, 
		DailyBonus, 
		RefreshOffers, 
		BankStorage, 
		EventBossCooldown, 
		EventBossEnd, 
		EventBossStart, 
		DailyFeaturesReset, 
		DailyDungeonBoss, 
		DailyDemonBoss,
		TowerReload,
		MonthlyCardExpireIn,
		AutoBattle,
		EventExpiration,
		Maintenance, 
		ScheduledMaintenance, 
		EnergyStewTimeFrom, 
		EnergyStewTimeTo, 
		EventTimeLimit, 
		[System.Obsolete("Unused")]
		MergeRecipesReload__UNUSED, 
		ChestEvent, 
		BarterShopJoureny, 
		BarterShopEvent, 
		BarterShopDailyTask, 
		BarterShopPVP, 
		HeroStamina, 
		ScheduledArenaMaintenance, 
		ArenaMaintenanceEnds, 
		[System.Obsolete("Adding an enum vallue violates SetMandatoryModelProperty on HeroPvpLeague serialization")]
		PvpFight__UNUSED, 
		ArenaFightRenew, 
		BossChallengeChallenge,
		BossChallengeRespawn,
		[System.Obsolete("Unused")]
		BossChallengeFight__UNUSED,
		ArenaReloadIn1Hour,
		EventMapTicketRecover,

		EventBattleLocationStarted,

		EventBattleLocationFinished,
		GuildTimeToDonateIn,
		GuildAcademyFirstTributeCooldown,

		/// <summary>
		/// BattleEventNotification1 to BattleEventNotification10 are consecutive, at 52 to 61.
		/// </summary>
		BattleEventNotification1,
		BattleEventNotification2,
		BattleEventNotification3,
		BattleEventNotification4,
		BattleEventNotification5,
		BattleEventNotification6,
		BattleEventNotification7,
		BattleEventNotification8,
		BattleEventNotification9,
		BattleEventNotification10,

		/// <summary>
		/// SIZE is 62, one past the last real timer. Any member added above it raises SIZE by one.
		/// </summary>
		SIZE
	}
	public enum TutorialElementType
	{
		Unknown = 0,
		BottomMenuQuestButton,
		QuestSlot, 
		BarberShopButtonWrapper, 
		QuestDetailsGoButton, 
		StageDetailsFightButton, 
		BattleHeroHealthBar, 
		BattleAttackEnemiesArea, 
		BattleTopStageProgressArea, 
		QuestSlotClaimButton, 
		ChestScreenOpenFreeSilverChest, 
		ChestScreenOpenFreeGoldenChest, 
		ChestScreenOpenFreeEthernalChest, 
		BottomMenuHeroButton, 
		HeroScreenGearTabButton, 
		ItemIconButton, 
		ItemDetailsPopupEquipButton, 
		HeroScreenEquippedOffhandButton,
		ItemDetailsPopupUpgradeButton,
		ItemUpgradePopupUpgradeButton,
		ItemUpgradePopupCloseButton,
		BattleSpellButtonsArea,
		BattleSpellButton,
		ItemDetailsPopupAddHealthOrb,
		ItemSlotWideOrbButtonOpen,
		ItemDetailsPopupOpenHealthOrbMenu,
		ItemDetailsPopupOpenUpgradeHealthOrbButton,
		OrbUpgradePopupUpgradeButton,
		OrbUpgradePopupCloseButton,
		BattleGUIArea,
		BattleEnemyHealthBar,
		BattleEnemy,
		BattleActionPoints,
		BattleTurnDelay,
		BattleEnemyActionPoints,
		ItemUpgradeCostArea,
		BottomMenuCampaginButton,
		GearShopButton,
		GearShopProductsArea,
		GearShopTimer,
		GearShopReloadButton,
		GearShopSellButton,
		TavernFreeStewArea,
		TavernWatchAdsArea,
		TavernSpinButton,
		OrbUpgradeCostArea,
		StageDetailsRewardsArea,
		MainHeroStatsArea,
		HeroScreenEquippedHeadButton,
		HeroScreenEquippedChestButton,
		HeroScreenEquippedHandsButton,
		HeroScreenEquippedLegsButton,
		HeroScreenEquippedRingButton,
		HeroScreenEquippedAmuletButton,
		HeroScreenEquippedMainhandButton,
		HeroScreenEquippedTalismanButton,
		GameScreenCity,
		CraftButton,
		ChallengeCraftButton,
		SubChallengeCraftResultContainer,
		SubChallengeCraftRequirements,
		SubChallengeCraftSlots,
		SubChallengeCraftFirstSlot,
		SubChallengeCraftButton,
		FilteredHeroInventoryScrollView,
		FilteredHeroInventoryTopBar,
		BattleGUIAreaCataclysm,
		BattleGUIAreaCataclysmHP,
		BattleGUIAreaCataclysmShield,
		BattleGUIDotsSelection,
		BattleGUIDotsShow4Spirits,
		BattleGUIEnemyAttackInfo,
		BattleGUIEnemyPanel,
		BattleGUIIntensityArea,
		BattleGUISprites,
		BottomMenuShopButton,
		HeroPower,
		HeroTalentsTab,
		LevelUpButton,
		QuestsGroupSummaryQuestGoButton,
		TalentEquipButton,
		TalentInventorySlot
	}
	public enum TutorialType
	{
		Unknown = 0,
		Initial, 
		Market, 
		Tavern, 
		Orb, 
		BossStage, 
		ChallengeCraft,
		InitialCataclysm,
		TalentIntensity,
		/// <summary>
		/// Declared last, this alias adds no number and leaves TalentIntensity at 8.
		/// </summary>
		None = Unknown
	}

	/// <summary>
	/// Popup is 0 and is the default blocker type.
	/// </summary>
	public enum UUIBlockerType
	{
		Popup = 0, 
		Input, 
		Tutorial
	}

	public enum UsableItemTargetPlace
	{
		None = 0,
		CityCraft,
		EventCraft, 
	}

	/// <summary>
	/// Gem is 0, so an unset field selects Gem; there is no neutral member.
	/// </summary>
	public enum WatchAdType
	{
		Gem = 0,
		Energy, 
		BankExtraGold, 
		JourneyShorten, 
		JungleSpin
	}
}
