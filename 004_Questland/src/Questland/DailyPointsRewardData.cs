using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of DailyPointsReward, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class DailyPointsRewardData
	{
		public int Gold;
		public int Number;
		public int Premium;
		public int RequiredPoints;
		public ItemData RewardItem;
	}
}
