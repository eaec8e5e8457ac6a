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
		public Dictionary<string, object> RankingRewards = new Dictionary<string, object>();
	}
}
