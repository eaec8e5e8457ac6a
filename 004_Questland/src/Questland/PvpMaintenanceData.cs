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
		public double EndInTimestamp;
		public int EndsIn;
		public int RewardsGivingEndIn;
		public double RewardsGivingEndsInTimestamp;
		public int RewardsGivingStartIn;
		public double RewardsGivingStartInTimestamp;
		public int StartIn;
		public double StartInTimestamp;
	}
}
