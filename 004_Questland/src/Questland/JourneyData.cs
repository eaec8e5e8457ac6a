using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Mission, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class JourneyData
	{
		public bool Completed;
		public bool Current;
		public int EndTime;
		public uint Id;
		public string Name;
		public RewardData RewardData;
		public int TravelTime;
		public double UpdateTimestamp;
	}
}
