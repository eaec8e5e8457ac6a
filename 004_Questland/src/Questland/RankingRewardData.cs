using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of RankingReward, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class RankingRewardData
	{
		public int FirstRewardedPosition;
		public int LastRewardedPosition;
		public RewardData Reward;
	}
}
