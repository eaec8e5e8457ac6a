using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of GearItem, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ItemData
	{
		[Serializable]
		public class AdditionalStatsFromReforgeData
		{
			public int Attack;
			public int Defense;
			public int Health;
			public int Magic;
			public int StatsSum;
		}

		[Serializable]
		public class AssetsData
		{
			public int BossChallengeLocationGraphicsID;
			public int UniversalChestGraphicID;
		}

		[Serializable]
		public class AttachmentData
		{
			public int Gold;
			public List<object> Items = new List<object>();
			public int Premium;
		}

		[Serializable]
		public class BoostData
		{
			public int ItemStrongerPerLevelPercent;
			public Dictionary<string, object> Limits = new Dictionary<string, object>();
		}

		[Serializable]
		public class ComponentData
		{
			public uint TemplateID;
		}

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
			public Dictionary<string, object> NextLevelPoints = new Dictionary<string, object>();
			public Dictionary<string, object> PointsForLevel = new Dictionary<string, object>();
		}

		[Serializable]
		public class IconsData
		{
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
		public class MainRewardData
		{
			public int Index;
			public Store.RewardType RewardType;
		}

		[Serializable]
		public class PVPData
		{
			public int ArenaLocationGraphicsID;
			public List<object> LeagueDrops = new List<object>();
			public int PvpLeaguesCount;
			public int PvpUnrankedPromotionPremiumReward;
			public int PvpUnrankedPromotionPvpCurrencyReward;
		}

		[Serializable]
		public class RewardItemData
		{
			public int TemplateID;
		}

		[Serializable]
		public class SaleDataData
		{
			public int ChangeToSpecialBgTime;
			public int EndTime;
			public int IconID;
			public int RegularProductID;
			public int RegularProductSubID;
			public int RegularProductType;
			public int ReqLevelMax;
			public int ReqLevelMin;
			public int StartTime;
		}

		[Serializable]
		public class TemplateDataData
		{
			public int Slot;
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

		public bool Active;
		public List<object> ActiveEffects = new List<object>();
		public AdditionalStatsFromReforgeData AdditionalStatsFromReforge = new AdditionalStatsFromReforgeData();
		public int Amount;
		public AssetsData Assets = new AssetsData();
		public AttachmentData Attachment = new AttachmentData();
		public bool AttachmentTaken;
		public List<object> BattleCampaignLoot = new List<object>();
		public int BattleLocationId;
		public Dictionary<BattleDifficulty,int> BattlesWon = new Dictionary<BattleDifficulty,int>();
		public Dictionary<BattleDifficulty,int> BattlesWonDaily = new Dictionary<BattleDifficulty,int>();
		public List<object> BeltItems = new List<object>();
		public List<object> BoldRewards = new List<object>();
		public List<object> BonusItems = new List<object>();
		public int BonusStamina;
		public BoostData Boost = new BoostData();
		public int BoostLevel;
		public int BuyLimit;
		public int BuyLimitDaily;
		public int Chest;
		public int ChestId;
		public int ChestRollGraphicId;
		public int CollectionSlot;
		public List<object> Collections = new List<object>();
		public ComponentData Component = new ComponentData();
		public List<ComponentData> Components = new List<ComponentData>();
		public int ConfirmationType;
		public bool ConfirmationWasDisplayed;
		public ConstantData Constant = new ConstantData();
		public string Content;
		public int Currency;
		public uint CurrencyTemplateID;
		public int CustomData;
		public List<object> CustomItems = new List<object>();
		public List<object> CustomTexts = new List<object>();
		public int DailyLimit;
		public Dictionary<BattleDifficulty,int> DailyLimitResetsDone = new Dictionary<BattleDifficulty,int>();
		public int DateTimestamp;
		public string Description;
		public int DictContainer;
		public string Discount;
		public GearItem.EquipSlot DockOwner;
		public DropRatesData DropRates;
		public int DurationSec;
		public PassiveEffectType Effect;
		public PassiveEffectType EffectType;
		public double EndTimeStamp;
		public int Energy;
		public int EnergyAmount;
		public Dictionary<string, object> EnergyCost = new Dictionary<string, object>();
		public int EnhanceLevel;
		public GearItem.EquipedPlace EquippedOn;
		public Dictionary<string, object> EventLoot = new Dictionary<string, object>();
		public int Experience;
		public int ExperienceBonus;
		public int ExtraIn;
		public Dictionary<string, object> ExtraItems = new Dictionary<string, object>();
		public int ExtraPart;
		public List<object> FeaturedItemTemplateIds = new List<object>();
		public Dictionary<BattleDifficulty,int> FirstCompletePremium = new Dictionary<BattleDifficulty,int>();
		public SubeventFlowType FlowType;
		public string Format;
		public long GiftboxId;
		public GlyphsCraftingConfigData GlyphsCraftingConfig = new GlyphsCraftingConfigData();
		public int Gold;
		public int GoldAmount;
		public int GoldBonus;
		public int GraphicsID;
		public int Group;
		public bool HardUnlocked;
		public bool HellUnlocked;
		public uint ID;
		public uint IconID;
		public IconsData Icons = new IconsData();
		public bool Id;
		public int Image1;
		public bool IsAvailable;
		public bool IsCurrent;
		public bool IsDeletingAfterClaim;
		public bool IsEvent;
		public bool IsLimitedDaily;
		public bool IsPreviousStageUnlocked;
		public bool IsTaken;
		public int Item;
		public int Item1ID;
		public int Item2ID;
		public int ItemJourneyCurrency;
		public Dictionary<BattleDifficulty,int> ItemUpgradeCurrency = new Dictionary<BattleDifficulty,int>();
		public List<object> Items = new List<object>();
		public int ItemsInSpin;
		public List<object> JourneyCompleteRewards = new List<object>();
		public int JumpingChestGraphicId;
		public ChestKind Kind;
		public int LegendaryRollGraphicId;
		public int Level;
		public List<GearItem.ItemQuality> LootQuality = new List<GearItem.ItemQuality>();
		public int MainItem;
		public MainRewardData MainReward = new MainRewardData();
		public int MergeDone;
		public int MergeLimit;
		public List<int> Milestones = new List<int>();
		public int ModifierValue;
		public string Name;
		public string Name1;
		public string Name2;
		public bool NewItems;
		public List<object> NewMilestones = new List<object>();
		public int Number;
		public List<object> Offers = new List<object>();
		public int Order;
		public ItemOrigin Origin;
		public Dictionary<BattleDifficulty,int> OwnedStars = new Dictionary<BattleDifficulty,int>();
		public bool Owner;
		public PVPData PVP = new PVPData();
		public int Paid;
		public int PetEvolveLevel;
		public List<int> PetSkillLevels = new List<int>();
		public int Potential;
		public int Premium;
		public int PremiumAmount;
		public int Price;
		public int PriceBasic;
		public int PriceGold;
		public int PricePremium;
		public int PricePremiumX10;
		public int Priority;
		public string ProductID;
		public List<object> RankingRewards = new List<object>();
		public bool Read;
		public int ReforgePoints;
		public int ReforgePowderToReturn;
		public int RequiredLevel;
		public int RequiredPoints;
		public int ResultItem;
		public List<object> Results = new List<object>();
		public Dictionary<BattleDifficulty,int> RewardExp = new Dictionary<BattleDifficulty,int>();
		public Dictionary<BattleDifficulty,int> RewardGold = new Dictionary<BattleDifficulty,int>();
		public int RewardGoldSpread;
		public Dictionary<BattleDifficulty,int> RewardHeroExp = new Dictionary<BattleDifficulty,int>();
		public RewardItemData RewardItem = new RewardItemData();
		public Dictionary<BattleDifficulty,int> RewardPremium = new Dictionary<BattleDifficulty,int>();
		public int Rewards;
		public bool Rotator;
		public SaleDataData SaleData = new SaleDataData();
		public Store.SaleType SaleType;
		public string Sender;
		public int ShowOnList;
		public bool ShowTimer;
		public Dictionary<string, object> SmeltConfig = new Dictionary<string, object>();
		public int Spin;
		public int StageNumber;
		public Dictionary<BattleDifficulty,List<int>> StarsRequiredTurns = new Dictionary<BattleDifficulty,List<int>>();
		public double StartTimeStamp;
		public int SubID;
		public int Tab;
		public int TabId;
		public List<object> Tabs = new List<object>();
		public TemplateDataData TemplateData = new TemplateDataData();
		public uint TemplateID;
		public Dictionary<string, object> TemplateRewards = new Dictionary<string, object>();
		public string Text1;
		public string Text2;
		public List<BarterShopData.BarterShopOfferData.Threshold> Thresholds = new List<BarterShopData.BarterShopOfferData.Threshold>();
		public string Title;
		public int TopBarGraphicID;
		public int TopUpPoints;
		public PassiveTriggerType TriggerType;
		public SubeventType Type;
		public double UpdateTimestamp;
		public int UpgradeCurrencyLoaded;
		public int UpgradePoints;
		public long UserID;
		public int VipPoints;
		public VipRequirementData VipRequirement = new VipRequirementData();
		public WatchAdsData WatchAds = new WatchAdsData();
	}
}
