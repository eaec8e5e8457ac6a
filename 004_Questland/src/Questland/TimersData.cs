using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of GameTimers, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class TimersData
	{
		public int JourneyReload;
		public int TowerReload;
	}
}
