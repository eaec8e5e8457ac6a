/*
 * Holds one craft challenge: its texts, time window, limits, slot and item requirements, reward
 * and sub-challenges. Reward starts as a new RewardData and every list starts empty, so none of
 * them is null after construction.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of ChallengeCraft, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ChallengeCraftData
	{
		public string Description;
		public int EndTimestamp;
		public int GraphicID;
		public bool HasCustomBackground;
		public int ID;
		public bool IsExchangeable;
		/// <summary>
		/// An int rather than a bool, as is Unlimited below, so code reading either compares
		/// numbers.
		/// </summary>
		public int IsMultiSelectAvailable;
		public int Limit;
		public string Name;
		public List<SubChallengeCraftRequirementData> Requirements = new List<SubChallengeCraftRequirementData>();
		public RewardData Reward = new RewardData();
		public bool ShowRewardIcon;
		public List<CraftSlotRequirementsData> SlotRequirements = new List<CraftSlotRequirementsData>();
		public int SortPriority;
		public int StartTimestamp;
		public List<SubChallengeCraftData> SubChallenges = new List<SubChallengeCraftData>();
		public int TabID;
		public int Unlimited;
	}
}
