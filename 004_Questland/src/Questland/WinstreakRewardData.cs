using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of WinstreakReward, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class WinstreakRewardData
	{
		public int Number;
		public RewardData RankingReward;
		public int RequairedWinstreak;
	}
}
