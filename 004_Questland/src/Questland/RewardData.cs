using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Reward, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class RewardData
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
		public class AttachmentData
		{
			public int Gold;
			public List<object> Items = new List<object>();
			public int Premium;
		}

		[Serializable]
		public class CriteriumData
		{
			public float CompletedValue;
			public BattleDifficulty Difficulty;
			public float RequiredValue;
		}

		[Serializable]
		public class RewardItemData
		{
			public int TemplateID;
		}

		public List<object> ActiveEffects = new List<object>();
		public AdditionalStatsFromReforgeData AdditionalStatsFromReforge = new AdditionalStatsFromReforgeData();
		public int Amount;
		public AttachmentData Attachment = new AttachmentData();
		public bool AttachmentTaken;
		public List<object> BattleCampaignLoot = new List<object>();
		public int BonusStamina;
		public int BoostLevel;
		public int Capacity;
		public int ChainIndex;
		public int Chest;
		public int Collected;
		public int CollectionSlot;
		public bool Completed;
		public string Content;
		public CriteriumData Criterium = new CriteriumData();
		public bool Current;
		public int CustomData;
		public List<object> CustomItems = new List<object>();
		public List<object> CustomTexts = new List<object>();
		public double DateEndSec;
		public double DateStartSec;
		public int DateTimestamp;
		public double Deadline;
		public string Description;
		public GearItem.EquipSlot DockOwner;
		public int EndTime;
		public int EndTimestamp;
		public int Energy;
		public int EnhanceLevel;
		public GearItem.EquipedPlace EquippedOn;
		public int Experience;
		public int ExperienceBonus;
		public List<object> FeaturedItemTemplateIds = new List<object>();
		public SubeventFlowType FlowType;
		public int Gold;
		public int GoldBonus;
		public int GoldTime;
		public int GraphicID;
		public int GraphicsID;
		public bool HasCustomBackground;
		public uint ID;
		public uint Id;
		public int Income;
		public int IsDaily;
		public bool IsDeletingAfterClaim;
		public bool IsExchangeable;
		public bool IsTaken;
		public int ItemJourneyCurrency;
		public int ItemUpgradeCurrency;
		public List<object> Items = new List<object>();
		public int Level;
		public int Limit;
		public List<int> Milestones = new List<int>();
		public int ModifierValue;
		public NPCBackgroundTypes NPCBackground;
		public NPCType NPCKind;
		public string Name;
		public List<object> NewMilestones = new List<object>();
		public int NextCapacity;
		public int NextIncome;
		public int NextLevel;
		public int NextRequiredUserLevel;
		public int NextUpgradeCost;
		public int Number;
		public ItemOrigin Origin;
		public int Owner;
		public int PetEvolveLevel;
		public List<int> PetSkillLevels = new List<int>();
		public int Premium;
		public int Priority;
		public int QuestLimit;
		public QuestType QuestType;
		public List<object> RankingRewards = new List<object>();
		public bool Read;
		public int ReforgePoints;
		public int ReforgePowderToReturn;
		public int RequireLevel;
		public uint RequiredAchievementId;
		public uint RequiredItemTplId;
		public int RequiredPoints;
		public int RequiredUserLevel;
		public int RequiredValue;
		public int Reward;
		public int RewardDailyPoints;
		public int RewardExperience;
		public RewardItemData RewardItem = new RewardItemData();
		public int RewardItemUpgradeCurrency;
		public int RewardLoot;
		public int RewardMoneyBasic;
		public int RewardMoneyPremium;
		public int RewardShipId;
		public int Rewards;
		public string Sender;
		public bool Show;
		public bool ShowRewardIcon;
		public int SortPriority;
		public int Spin;
		public int StartTimestamp;
		public List<object> SubChallenges = new List<object>();
		public int TabID;
		public int TabId;
		public uint TemplateID;
		public Dictionary<string, object> TemplateRewards = new Dictionary<string, object>();
		public double TimeStamp;
		public string Title;
		public int TopUpPoints;
		public int TravelTime;
		public SubeventType Type;
		public double UpdateTimestamp;
		public int UpgradeCost;
		public int UpgradeCurrencyLoaded;
		public int UpgradePoints;
		public long UserID;
		public int VipLevelForRewardMultiplyTimes2;
		public int VipPoints;
	}
}
