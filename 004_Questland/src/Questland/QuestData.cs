/*
 * Holds one quest: its texts, timing, requirements, rewards, NPC look, and its criterium in a
 * nested CriteriumInfo.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Quest, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class QuestData
	{
		/// <summary>
		/// Groups location, difficulty, item and stage fields with CompletedValue and
		/// RequiredValue. Criterium is created at construction, so its fields read as defaults (0
		/// or null) until they are set.
		/// </summary>
		[Serializable]
		public class CriteriumInfo
		{
			public Tornelia.Questland.Battle.BattleLocationType BattleLocation;
			public uint BattleLocationId;
			public int CompletedValue;
			public string Description;
			public BattleDifficulty Difficulty;
			public uint EmblemId;
			public GearItem.ItemGroup Group;
			public Place Place;
			public GearItem.ItemQuality Quality;
			public int RequiredValue;
			public GearItem.EquipSlot Slot;
			public int StageNumber;
		}


		public int ChainIndex;
		public int Collected;
		public int Completed;
		public CriteriumInfo Criterium = new CriteriumInfo();
		/// <summary>
		/// DateStartSec, DateEndSec and Deadline are doubles, while EventTimer is an int kept
		/// beside the HasEventTimer flag.
		/// </summary>
		public double DateEndSec;
		public double DateStartSec;
		public double Deadline;
		public string Description;
		public int EventTimer;
		public bool HasEventTimer;
		public uint Id;
		/// <summary>
		/// IsDaily is an int, not a bool, so tests on it compare numbers.
		/// </summary>
		public int IsDaily;
		public int Level;
		public NPCBackgroundTypes NPCBackground;
		public NPCType NPCKind;
		public string Name;
		public int QuestLimit;
		public QuestType QuestType;
		public int RequireLevel;
		public uint RequiredAchievementId;
		public uint RequiredItemTplId;
		public int RewardDailyPoints;
		public int RewardExperience;
		public int RewardItemUpgradeCurrency;
		public ItemData RewardLoot;
		public int RewardMoneyBasic;
		public int RewardMoneyPremium;
		public int RewardShipId;
		public bool Show;
		public double UpdateTimestamp;
	}
}
