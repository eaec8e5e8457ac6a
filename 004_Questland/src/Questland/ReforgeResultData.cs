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
		public Dictionary<GearItem.StatType, int> StatsAfterReforge = new Dictionary<GearItem.StatType, int>();
		public Dictionary<GearItem.StatType, int> StatsBeforeReforge = new Dictionary<GearItem.StatType, int>();
	}
}
