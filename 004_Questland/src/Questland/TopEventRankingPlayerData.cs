using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of TopEventRankingPlayer, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class TopEventRankingPlayerData
	{
		public string GuildShortcut;
		public uint Id;
		public string Name;
		public SubeventType SubEventType;
	}
}
