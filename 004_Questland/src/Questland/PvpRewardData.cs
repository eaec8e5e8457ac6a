using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PvpReward, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PvpRewardData
	{
		public int LeagueNumber;
		public RankingRewardData RankingReward;
	}
}
