using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PlayerHero, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PlayerHeroData
	{
		public uint ID;
		public string PlayerID;
		public string Token;
	}
}
