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
		public Dictionary<string, object> LeagueAdvanceRewards = new Dictionary<string, object>();
		public Dictionary<string, object> LeagueRewards = new Dictionary<string, object>();
		public List<object> WinstreakRewards = new List<object>();
	}
}
