using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Ranking, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class RankingData
	{
		public List<RankingPositionData> RankingPositions = new List<RankingPositionData>();
		public RankingType Type;
		public double UpdateTimeStamp;
	}
}
