using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of WearableSet, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class WearableSetData
	{
		public uint ID;
		public uint IconID;
		public string Name;
	}
}
