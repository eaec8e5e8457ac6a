using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of RankingRewards, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class RankingRewardsData
	{
		public Dictionary<RankingType, List<RankingRewardData>> RankingRewards = new Dictionary<RankingType, List<RankingRewardData>>();
	}
}
