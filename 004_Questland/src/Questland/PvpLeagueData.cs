using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PvpLeague, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PvpLeagueData
	{
		public Dictionary<string, object> Heroes = new Dictionary<string, object>();
		public int Index;
		public double LastRankingUpdateTimestamp;
		public bool Number;
		public int Places;
		public List<object> UnrankedEnemies = new List<object>();
		public int UnrankedFirstPositionWinsNumber;
		public int UnrankedFirstPromotedPosition;
		public int UnrankedHeroPosition;
		public int UnrankedHeroWins;
		public int UnrankedMinimumWins;
		public int UnrankedPlayersCount;
		public Dictionary<string, object> UnrankedRanking = new Dictionary<string, object>();
	}
}
