using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of its parser, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BossChallengeBarData
	{
		public int BossLevel;
		public string BossName;
		public uint HeroId;
		public int HeroLevel;
		public string HeroNick;
		public double Timestamp;
	}
}
