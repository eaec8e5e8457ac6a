using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of EventMilestone, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class EventMilestoneData
	{
		public int RequiredValue;
		public RewardData Reward;
	}
}
