using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of EventProgress, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class EventProgressData
	{
		public Dictionary<SubeventType, int> SubEventProgresses = new Dictionary<SubeventType, int>();
		public int TalentsLootCount;
	}
}
