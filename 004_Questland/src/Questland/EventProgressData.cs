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
		public Dictionary<string, object> SubEventProgresses = new Dictionary<string, object>();
		public int TalentsLootCount;
	}
}
