/*
 * Reads the PvP maintenance and reward-giving countdowns and turns them into absolute timestamps
 * on the world PvpMaintenance object. NotifyFinished then calls SetupTimers, which works from
 * those fields.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class PvpMaintenanceParser : Parser<PvpMaintenance, PvpMaintenanceData>
	{
		private const string TAG_START_IN = "start_in";
		private const string TAG_END_IN = "end_in";

		private const string TAG_REWARDS_START_IN = "start_in0";
		private const string TAG_REWARDS_END_IN = "end_in0";

		protected override PvpMaintenance GetTargetObject(Dictionary<string, object> data)
		{
			return GameMaster.World.PvpMaintenance;
		}

		public override void NotifyFinished()
		{
			GameMaster.World.PvpMaintenance.SetupTimers();
		}
		
		protected override void ParseData(Dictionary<string, object> data, PvpMaintenanceData storage)
		{
			TryParseType(TAG_END_IN, data, ref storage.EndsIn);
			TryParseType(TAG_START_IN, data, ref storage.StartIn);

			TryParseType(TAG_REWARDS_START_IN, data, ref storage.RewardsGivingStartIn);
			TryParseType(TAG_REWARDS_END_IN, data, ref storage.RewardsGivingEndIn);

			// One current time is used for all four sums, so they share a base. For example,
			// EndsIn 120 at time 1000 gives EndInTimestamp 1120. A countdown whose key is missing
			// keeps its earlier relative value and is added to the new time.
			double currentTime = Timer.Timestamp();

			storage.RewardsGivingStartInTimestamp = currentTime + storage.RewardsGivingStartIn;
			storage.RewardsGivingEndsInTimestamp = currentTime + storage.RewardsGivingEndIn;
			storage.EndInTimestamp = currentTime + storage.EndsIn;
			storage.StartInTimestamp = currentTime + storage.StartIn;
		}

	}
}
