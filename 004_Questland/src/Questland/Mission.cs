/*
 * Wraps one journey mission's data with read-only accessors; CurrentReward wraps the mission's
 * reward data in a new Reward on every call.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class Mission : DataObject<JourneyData>
	{
		public string Name
		{
			get { return Data.Name; }
		}

		public uint ID
		{
			get { return Data.Id; }
		}

		public double UpdateTimestamp
		{
			get { return Data.UpdateTimestamp; }
		}

		public int TravelTime
		{
			get { return Data.TravelTime; }
		}

		public bool Completed
		{
			get { return Data.Completed; }
		}

		public bool Current
		{
			get { return Data.Current; }
		}

		public int EndTime
		{
			get { return Data.EndTime; }
		}

		public Reward CurrentReward()
		{
			return DataObject<RewardData>.Create<Reward>(Data.RewardData);
		}
	}
}
