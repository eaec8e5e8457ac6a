using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PvpLeaguePromotionInfo, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PvpLeaguePromotionInfoData
	{
		public int CurrentLeagueNumber;
		public int PreviousLeagueNumber;
		public int ReloadDay;
	}
}
