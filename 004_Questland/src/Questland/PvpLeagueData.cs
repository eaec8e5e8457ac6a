/*
 * Holds one PvP league: its ranked heroes, places, unranked enemies and unranked ranking, plus
 * counters for unranked promotion.
 */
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
		/// <summary>
		/// Both ranking maps are keyed by int and start empty; reading a key with no entry through
		/// the indexer throws.
		/// </summary>
		public Dictionary<int, RankingPositionData> Heroes = new Dictionary<int, RankingPositionData>();
		public int Index;
		public double LastRankingUpdateTimestamp;
		public int Number;
		public List<int> Places = new List<int>();
		public List<RankingPositionData> UnrankedEnemies = new List<RankingPositionData>();
		public int UnrankedFirstPositionWinsNumber;
		public int UnrankedFirstPromotedPosition;
		public int UnrankedHeroPosition;
		public int UnrankedHeroWins;
		public int UnrankedMinimumWins;
		public int UnrankedPlayersCount;
		public Dictionary<int, RankingPositionData> UnrankedRanking = new Dictionary<int, RankingPositionData>();
	}
}
