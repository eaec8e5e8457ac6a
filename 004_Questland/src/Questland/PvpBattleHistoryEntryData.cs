using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PvpBattleHistoryEntry, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PvpBattleHistoryEntryData
	{
		public double BattleTimestamp;
		public RankingPositionData HeroProfile;
		public Tornelia.Questland.Battle.BattleResultType Win;
	}
}
