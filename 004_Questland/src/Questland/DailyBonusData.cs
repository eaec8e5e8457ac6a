using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of DailyBonus, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class DailyBonusData
	{
		public Dictionary<int, RewardData> Rewards = new Dictionary<int, RewardData>();
	}
}
