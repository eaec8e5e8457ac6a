/*
 * Holds one craft challenge as a plain serializable record: its time window, limits, reward and
 * requirements. SubChallenges nests more records of the same type, so a challenge can form a tree
 * of any depth.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of SubChallengeCraft, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class SubChallengeCraftData
	{
		public int ChallengeParentID;
		public string Description;
		public int EndTimestamp;
		public int GraphicID;
		public int HasCustomBackground;
		public int ID;
		public bool IsExchangeable;
		public bool IsMultiSelectAvailable;
		public int Limit;
		public string Name;
		/// <summary>
		/// The lists and Reward start as new empty objects, so a fresh instance has empty
		/// collections here, not null.
		/// </summary>
		public List<SubChallengeCraftRequirementData> Requirements = new List<SubChallengeCraftRequirementData>();
		public RewardData Reward = new RewardData();
		public int ShowRewardIcon;
		public List<CraftSlotRequirementsData> SlotRequirements = new List<CraftSlotRequirementsData>();
		public int SortPriority;
		public int StartTimestamp;
		public List<SubChallengeCraftData> SubChallenges = new List<SubChallengeCraftData>();
		public int TabID;
		public bool Unlimited;
	}
}
