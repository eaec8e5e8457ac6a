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
		public string GuildShortcut;
		public int HeroId;
		public List<ItemData> HeroItems = new List<ItemData>();
		public int HeroLevel;
		public string HeroName;
		public int HeroScore;
		public bool NewItems;
		public int PositionFromServer;
		public int PowerTrialResult;
		public List<EventRankingData.RankingPositionData> RankingPositions = new List<EventRankingData.RankingPositionData>();
		public RankingType RankingType;
		public int Score;
		public SubeventType SubeventType;
		public SubeventType Type;
	}
}
