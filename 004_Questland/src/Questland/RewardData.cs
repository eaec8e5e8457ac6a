/*
 * Holds one reward as int fields for gold, experience, energy, premium and other currencies, plus
 * two item lists and a uint-to-int template map. All of its collections start empty.
 */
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
		public int BonusStamina;
		public int CustomData;
		public List<ItemData> CustomItems = new List<ItemData>();
		public int Energy;
		public int Experience;
		public int ExperienceBonus;
		public int Gold;
		public int GoldBonus;
		public bool IsTaken;
		public int ItemJourneyCurrency;
		public int ItemUpgradeCurrency;
		public List<ItemData> Items = new List<ItemData>();
		public RewardOrigin Origin;
		public int Premium;
		/// <summary>
		/// Keyed by uint, like the template ids in ConfigData; a missing key simply has no entry.
		/// </summary>
		public Dictionary<uint, int> TemplateRewards = new Dictionary<uint, int>();
		public int TopUpPoints;
		public int VipLevelForRewardMultiplyTimes2;
		public int VipPoints;
	}
}
