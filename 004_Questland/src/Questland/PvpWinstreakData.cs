using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PvpWinstreak, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PvpWinstreakData
	{
		public int Winstreak;
		public List<RankingPositionData> WinstreakEnemies = new List<RankingPositionData>();
	}
}
