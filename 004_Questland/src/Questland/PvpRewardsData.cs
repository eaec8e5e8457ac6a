using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PvpRewards, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PvpRewardsData
	{
		public Dictionary<int, RewardData> LeagueAdvanceRewards = new Dictionary<int, RewardData>();
		public Dictionary<int, List<PvpRewardData>> LeagueRewards = new Dictionary<int, List<PvpRewardData>>();
		public List<WinstreakRewardData> WinstreakRewards = new List<WinstreakRewardData>();
	}
}
