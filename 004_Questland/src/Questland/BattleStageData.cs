/*
 * Holds one stage of a battle location, with most values kept per difficulty in dictionaries keyed
 * by BattleDifficulty. A difficulty absent from one of these dictionaries has no entry, so reading
 * it with the indexer throws KeyNotFoundException; TryGetValue or ContainsKey avoids that.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of BattleStage, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BattleStageData
	{
		public int BattleLocationId;
		public Dictionary<BattleDifficulty,int> BattlesWon = new Dictionary<BattleDifficulty,int>();
		public Dictionary<BattleDifficulty,int> BattlesWonDaily = new Dictionary<BattleDifficulty,int>();
		/// <summary>
		/// DailyLimit is one value for all difficulties, while the won and reset counters beside it
		/// are kept per difficulty.
		/// </summary>
		public int DailyLimit;
		public Dictionary<BattleDifficulty,int> DailyLimitResetsDone = new Dictionary<BattleDifficulty,int>();
		public Dictionary<BattleDifficulty, int> EnergyCost = new Dictionary<BattleDifficulty, int>();
		public Dictionary<BattleDifficulty, List<ItemData>> EventLoot = new Dictionary<BattleDifficulty, List<ItemData>>();
		public Dictionary<BattleDifficulty, ItemData> ExtraItems = new Dictionary<BattleDifficulty, ItemData>();
		public Dictionary<BattleDifficulty,int> FirstCompletePremium = new Dictionary<BattleDifficulty,int>();
		public int GraphicsID;
		public bool HardUnlocked;
		public bool HellUnlocked;
		public int ID;
		public bool IsPreviousStageUnlocked;
		public Dictionary<BattleDifficulty,int> ItemUpgradeCurrency = new Dictionary<BattleDifficulty,int>();
		/// <summary>
		/// A plain list rather than a per-difficulty map, so its entries carry no difficulty key.
		/// </summary>
		public List<GearItem.ItemQuality> LootQuality = new List<GearItem.ItemQuality>();
		public string Name;
		public Dictionary<BattleDifficulty,int> OwnedStars = new Dictionary<BattleDifficulty,int>();
		public Dictionary<BattleDifficulty,int> RewardExp = new Dictionary<BattleDifficulty,int>();
		public Dictionary<BattleDifficulty,int> RewardGold = new Dictionary<BattleDifficulty,int>();
		public int RewardGoldSpread;
		public Dictionary<BattleDifficulty,int> RewardHeroExp = new Dictionary<BattleDifficulty,int>();
		public Dictionary<BattleDifficulty,int> RewardPremium = new Dictionary<BattleDifficulty,int>();
		public int StageNumber;
		/// <summary>
		/// Each difficulty maps to its own list of ints, so a missing difficulty and an empty list
		/// are two different cases for a reader.
		/// </summary>
		public Dictionary<BattleDifficulty,List<int>> StarsRequiredTurns = new Dictionary<BattleDifficulty,List<int>>();
	}
}
