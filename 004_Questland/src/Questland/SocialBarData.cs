using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of SocialBar, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class SocialBarData
	{
		public int Container;
		public uint HeroId;
		public uint HeroLevel;
		public string HeroNick;
		public uint RewardCount;
		public uint RewardId;
		public string Source;
		public long TimeStamp;
	}
}
