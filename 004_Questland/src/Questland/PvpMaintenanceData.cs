using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PvpMaintenance, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PvpMaintenanceData
	{
		public int EndInTimestamp;
		public int EndsIn;
		public int RewardsGivingEndIn;
		public int RewardsGivingEndsInTimestamp;
		public int RewardsGivingStartIn;
		public int RewardsGivingStartInTimestamp;
		public int StartIn;
		public int StartInTimestamp;
	}
}
