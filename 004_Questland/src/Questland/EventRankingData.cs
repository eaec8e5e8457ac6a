using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of EventRanking, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class EventRankingData
	{
		[Serializable]
		public class RankingPositionData
		{
			public string GuildShortcut;
			public uint HeroId;
			public int HeroLevel;
			public string HeroName;
			public int Score;
			public SubeventType SubeventType;
		}


		public string GuildShortcut;
		public uint HeroId;
		public int HeroLevel;
		public string HeroName;
		public List<RankingPositionData> RankingPositions = new List<RankingPositionData>();
		public int Score;
		public SubeventType SubeventType;
		public SubeventType Type;
	}
}
