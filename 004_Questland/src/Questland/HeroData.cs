/*
 * Holds one hero's state as plain serializable fields: looks, stats, currencies, counts used,
 * timers, spins, guild and league standing, and collection slots. Dictionaries and lists start
 * empty and the nullable Temp fields start null. A fresh instance therefore has no entries in its
 * maps, rather than zero values under each key.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Hero, HeroProfile, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class HeroData
	{
		/// <summary>
		/// One element of Collections with no id of its own, so collections are told apart by
		/// index. UnlockedSlots is a single int, while SlotsUpgrade is a separate list that can
		/// differ from it in length.
		/// </summary>
		[Serializable]
		public class CollectionData
		{
			public List<float> SlotsUpgrade = new List<float>();
			public int UnlockedSlots;
		}


		public int Armor;
		public float AttackStat;
		public int AutoBattleUsedCount;
		public int BankWatchAdsUsed;
		/// <summary>
		/// BaseStats, ConsumableStats, ItemsStats and TrainedStats all map int to int and start
		/// empty; a stat missing from one of them has no entry, so reads need TryGetValue.
		/// </summary>
		public Dictionary<int,int> BaseStats = new Dictionary<int,int>();
		public int BattleX10Used;
		public int BodyColor;
		public Dictionary<int,int> BodyElements = new Dictionary<int,int>();
		public int ChBossEnergy;
		public List<CollectionData> Collections = new List<CollectionData>();
		public Dictionary<int,int> ConsumableStats = new Dictionary<int,int>();
		public float CriticalHitChance;
		public float CriticalHitMultiplier;
		public int CurrentItemsIndexPoints;
		public int DailyBonusRewardsTaken;
		public int DailyResetTime;
		public int DailyTaskPoints;
		public int DailyTasksTaken;
		public float Defence;
		public float DefenceChance;
		public float DefenceStat;
		public float Dodge;
		public int Energy;
		public int EnergyAdsViewed;
		public int EnergyBuyUsed;
		public int EnergyRenewUsed;
		/// <summary>
		/// The event maps are keyed by SubeventType, so each subevent has its own multiplier, free
		/// spins, chest timestamp and legendary draw value. A subevent the data did not include has
		/// no entry at all.
		/// </summary>
		public Dictionary<SubeventType, int> EventSpinMultipliers = new Dictionary<SubeventType, int>();
		public int ExistsDays;
		public int Experience;
		public int ExperienceNextLevel;
		public int ExperiencePreviousLevel;
		public int FameLevel;
		public int FamePoints;
		public int FightPointsNextRenewTime;
		public HeroCharacteristics.FightingClass FightingClass;
		/// <summary>
		/// A double timestamp, like PrevActiveTimeStamp and UpdateTimestamp, while the Next...Time
		/// fields are ints.
		/// </summary>
		public Dictionary<SubeventType, double> FreeEventChestTimestamps = new Dictionary<SubeventType, double>();
		public int FreeEventSpins;
		public Dictionary<SubeventType, int> FreeEventSpinsAmount = new Dictionary<SubeventType, int>();
		public int FreeNormalSpins;
		public HeroCharacteristics.Gender Gender;
		public int GenderChangesLeft;
		public int GlobalRankPosition;
		public int GuildID;
		public int GuildTreasureBits;
		public int HairColor;
		public float HealthStat;
		public int HeroLeague;
		public int HeroLeagueIndex;
		public int HeroPower;
		public uint Id;
		public bool IsEventActive;
		public bool IsPartialData;
		public int ItemShopReloadsDone;
		public Dictionary<int,int> ItemsStats = new Dictionary<int,int>();
		public int JourneyReloadsDone;
		public int JourneyReward;
		public int JourneyWatchAdsUsed;
		public String Language;
		public double LastGlobalRankPositionRefresh;
		public int LastPowerTrialResult;
		public int LastSurvivalResult;
		public int LeagueAdvanceRewardsTaken;
		public int LeagueLostFights;
		public int Level;
		public float MagicStat;
		public int MaxDamage;
		public int MaxHp;
		public int MaxInventoryGlyphsSize;
		public int MaxInventorySize;
		public int MinDamage;
		public int MoneyBasic;
		public int MoneyPremium;
		public int MonthlyCardExpireIn;
		public string Name;
		public int NameChangesLeft;
		public int NextAutoBattleTime;
		public int NextDailyBonusRewardTime;
		public int NextEnergyTime;
		public int NextEventMapTicketTime;
		public int NextFreeBronzeChestTime;
		public int NextFreeEventChestTime;
		public int NextFreeGoldChestTime;
		public int NextFreeSilverChestTime;
		public int NextJourneysTime;
		public Dictionary<SubeventType, int> NextLegendaryDrawInEventChests = new Dictionary<SubeventType, int>();
		public int NextStaminaTime;
		public int OpenedEventChestsLegendary;
		public int OpenedGoldChestsLegendary;
		public int Options;
		public int PremiumNormalSpins;
		public int PremiumPurchased;
		public double PrevActiveTimeStamp;
		public int PvpLeagueRenewUsed;
		public int PvpPossibleLeagueBattles;
		public int PvpUnrankedBattleWinsCount;
		public HeroCharacteristics.Race Race;
		public float ReductionPct;
		public int SaveFromDyingPricePremium;
		public string SecretCode;
		public int SecretCodesByMe;
		public int SecretCodesByOthers;
		public int ShipId;
		public int ShipRentSecondsLeft;
		public float SkillPower;
		public bool SpecialOfferSwitchOldNew;
		public int SpinWatchAdsUsed;
		public int Stamina;
		public int StaminaRenewUsed;
		/// <summary>
		/// Two levels of int keys: reading one price needs both keys present, and a missing outer
		/// key throws before the inner one is ever tried.
		/// </summary>
		public Dictionary<int,Dictionary<int,int>> StatPrices = new Dictionary<int,Dictionary<int,int>>();
		/// <summary>
		/// Nullable, so null stands apart from 0 and a reader can tell an unset value from a real
		/// zero, which the plain int fields cannot show.
		/// </summary>
		public int? TempDailyTasksTaken;
		public int? TempMoneyBasic;
		public int? TempMoneyPremium;
		public Dictionary<int,int> TrainedStats = new Dictionary<int,int>();
		public uint TutorialStep;
		public int UnreadMessages;
		public double UpdateTimestamp;
		public int VipStatus;
		public int WatchAdsViewed;
	}
}
