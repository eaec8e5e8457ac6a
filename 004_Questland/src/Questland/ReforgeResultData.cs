using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of ReforgeResult, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ReforgeResultData
	{
		public int ReforgeDoneCount;
		public Dictionary<string, object> StatsAfterReforge = new Dictionary<string, object>();
		public Dictionary<string, object> StatsBeforeReforge = new Dictionary<string, object>();
	}
}
