/*
 * Holds the game configuration as one object made of nested sections: assets, boosts, collections,
 * constants, glyph crafting, icons, PvP, prices, VIP requirements and watch-ads limits, plus
 * journey rewards and smelt values. Every section and collection is created at construction. A
 * path such as Constant.EnergyMax therefore reads as 0, rather than failing on a null section,
 * before any reply has filled it. The values are plain fields with no checks, so their ranges and
 * units come only from the data.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of GameConfig, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ConfigData
	{
		/// <summary>
		/// One element of the Collections list; the type has no id field, so collections are told
		/// apart only by their position in that list.
		/// </summary>
		[Serializable]
		public class Collection
		{
			public uint CurrencyTemplateID;
			public int NextSlotUnlockLevelDiff;
			public List<GearItem.StatType> SlotTypes = new List<GearItem.StatType>();
			public int UnlockCost;
			public int UpgradeCost;
		}

		[Serializable]
		public class AssetsData
		{
			public int BossChallengeLocationGraphicsID;
			public int UniversalChestGraphicID;
		}

		[Serializable]
		public class BoostData
		{
			public int ItemStrongerPerLevelPercent;
			/// <summary>
			/// Keyed by item quality; a quality with no entry is absent rather than zero, so reads
			/// need TryGetValue.
			/// </summary>
			public Dictionary<GearItem.ItemQuality, int> Limits = new Dictionary<GearItem.ItemQuality, int>();
		}

		/// <summary>
		/// Template ids here are uint while counts, costs and times are int; SellRatio and the two
		/// reforge modifier fields are the only float values.
		/// </summary>
		[Serializable]
		public class ConstantData
		{
			public uint BattleEventBossTicket;
			public uint BattleEventBossTicketMageTplID;
			public uint BattleEventBossTicketWarriorTplID;
			public uint BattleEventCurrency1;
			public uint BattleEventCurrency2;
			public uint BattleEventGuildBossTicketTplID;
			public uint BattleEventMapAutoBattleTickets;
			public uint BattleEventMapTickets;
			public uint BattleEventMedal;
			public uint BattleEventTrophies;
			public int ChestLegendaryDrawFrequency;
			public int EnergyBuyAmount;
			public int EnergyMax;
			public int EnergyRenewRateMinutes;
			public int EventBattleExperienceRequiredLevel;
			public int EventMapTicketsMax;
			public int EventMapTicketsRecoverTime;
			public int ExtendInventorySlots;
			public uint ExtractCurrencyTplId;
			public int ExtractPayCost;
			public int FightPointsRenewRateMinutes;
			public int GlyphEnhancePerLevel;
			public int InventorySizeMax;
			public uint ItemDailyTaskCurrencyTplId;
			public uint ItemHonorCurrencyTplId;
			public uint ItemJourneyCurrencyTplId;
			public uint ItemReforgeCurrencyTplId;
			public uint ItemUpgradeCurrencyTplId;
			public int MaxEnergyRenewPerDay;
			public int MaxHeroLevel;
			public int MaximumPossiblePvpFightPoints;
			public int NameChangeRequiredLevel;
			public int OverLimitInventorySize;
			public int ReforgePointCost;
			public float ReforgePointsBoostLevelModyfier;
			public float ReforgePointsUpgradeLevelModyfier;
			public uint RenewLesserCurrencyTplId;
			public uint RenewSuperiorCurrencyTplId;
			public float SellRatio;
			public int StaminaMax;
			public int StaminaRenewRateMinutes;
			public int StartInventorySize;
		}

		[Serializable]
		public class GlyphsCraftingConfigData
		{
			/// <summary>
			/// Both maps go from an int key to a list of ints; a key that is present with an empty
			/// list and a key that is missing are separate cases for any reader.
			/// </summary>
			public Dictionary<int, List<int>> NextLevelPoints = new Dictionary<int, List<int>>();
			public Dictionary<int, List<int>> PointsForLevel = new Dictionary<int, List<int>>();
		}

		[Serializable]
		public class IconsData
		{
			/// <summary>
			/// Every field in this section is a uint template id; none of them is a count.
			/// </summary>
			public uint CraftTokenEpicTplID;
			public uint CraftTokenLegendaryTplID;
			public uint CraftTokenRareTplID;
			public uint CraftTokenUncommonTplID;
			public uint EnergyStewTplID;
			public uint EnergyTplID;
			public uint ExperienceTplID;
			public uint GoldTplID;
			public uint GuildCurrencyTplID;
			public uint GuildExpTplID;
			public uint GuildFameTplID;
			public uint PremiumTplId;
			public uint TopupPointsTplId;
			public uint VipPointsTplId;
		}

		[Serializable]
		public class PVPData
		{
			public int ArenaLocationGraphicsID;
			/// <summary>
			/// A list, so its entries are told apart only by index.
			/// </summary>
			public List<int> LeagueDrops = new List<int>();
			public int PvpLeaguesCount;
			public int PvpUnrankedPromotionPremiumReward;
			public int PvpUnrankedPromotionPvpCurrencyReward;
		}

		[Serializable]
		public class PriceData
		{
			/// <summary>
			/// The bag-extend, energy, journey-reload, shop-reload and daily-limit prices are
			/// lists, while the journey finish factors are five separate ints.
			/// </summary>
			public List<float> BagExtendModyfiers = new List<float>();
			public int BankMonthlyCard;
			public List<int> BuyEnergyByPremiumPrices = new List<int>();
			public int JourneyFinishFactorA;
			public int JourneyFinishFactorB;
			public int JourneyFinishFactorC;
			public int JourneyFinishFactorD;
			public int JourneyFinishFactorE;
			public List<int> JourneyReloadsPremium = new List<int>();
			public int ReforgeBasic;
			public int ReforgePremium;
			public List<float> ShopReloadsModyfiers = new List<float>();
			public List<int> StageBattlesDailyLimitsPremium = new List<int>();
			public int WinstreakShuffle;
		}

		[Serializable]
		public class VipRequirementData
		{
			public int BattleX10Level;
			public int SkipForwardLevel;
		}

		[Serializable]
		public class WatchAdsData
		{
			public int Ars1WatchAdsJourneyShortenMin;
			public int DailyLimit;
			public int PremiumPerViewed;
			public int WatchAdsBankBonusLimit;
			public int WatchAdsBankGoldBonusPer;
			public int WatchAdsEnergyAmount;
			public int WatchAdsEnergyMaxUses;
			public int WatchAdsJourneyShortenMin;
			public int WatchAdsJourneytTimeLimit;
			public int WatchAdsSpinLimit;
		}


		/// <summary>
		/// Each section is assigned at declaration and can be replaced whole by a later assignment;
		/// a reference held to the old section object then keeps its old values.
		/// </summary>
		public AssetsData Assets = new AssetsData();
		public BoostData Boost = new BoostData();
		public List<Collection> Collections = new List<Collection>();
		public ConstantData Constant = new ConstantData();
		public GlyphsCraftingConfigData GlyphsCraftingConfig = new GlyphsCraftingConfigData();
		public IconsData Icons = new IconsData();
		public List<ItemData> JourneyCompleteRewards = new List<ItemData>();
		public PVPData PVP = new PVPData();
		public PriceData Price = new PriceData();
		/// <summary>
		/// Keyed by item quality like Boost.Limits, and also starts empty.
		/// </summary>
		public Dictionary<GearItem.ItemQuality, int> SmeltConfig = new Dictionary<GearItem.ItemQuality, int>();
		public VipRequirementData VipRequirement = new VipRequirementData();
		public WatchAdsData WatchAds = new WatchAdsData();
	}
}
