using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of RankingPosition, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class RankingPositionData
	{
		public double BattleTimestamp;
		public string GuildShortcut;
		public uint HeroId;
		public List<object> HeroItems = new List<object>();
		public int HeroLevel;
		public string HeroName;
		public int HeroProfile;
		public int HeroScore;
		public Dictionary<string, object> Heroes = new Dictionary<string, object>();
		public int Index;
		public double LastRankingUpdateTimestamp;
		public bool NewItems;
		public int Number;
		public int Places;
		public int PositionFromServer;
		public int PowerTrialResult;
		public List<object> RankingPositions = new List<object>();
		public RankingType RankingType;
		public int Score;
		public string StatusOrErrorMessage;
		public SubeventType SubeventType;
		public SubeventType Type;
		public int UnrankedEnemies;
		public int UnrankedFirstPositionWinsNumber;
		public int UnrankedFirstPromotedPosition;
		public int UnrankedHeroPosition;
		public int UnrankedHeroWins;
		public int UnrankedMinimumWins;
		public int UnrankedPlayersCount;
		public Dictionary<string, object> UnrankedRanking = new Dictionary<string, object>();
		public double ValidityTimestamp;
		public int Win;
	}
}
