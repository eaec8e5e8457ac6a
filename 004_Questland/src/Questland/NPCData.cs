using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of NPC, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class NPCData
	{
		public uint Id;
		public string Name;
		public NPCType Type;
	}
}
