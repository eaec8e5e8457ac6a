using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of MonthlyCard, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class MonthlyCardData
	{
		public ItemData Item1ID;
		public ItemData Item2ID;
		public int RewardGold;
		public int RewardPremium;
	}
}
