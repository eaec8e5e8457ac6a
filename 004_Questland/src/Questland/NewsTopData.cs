using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of NewsTop, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class NewsTopData
	{
		public int BigGraphicsId;
		public long EndTime;
		public int Id;
		public bool ShowTime;
		public long StartTime;
		public int TargetCraft;
		public int TargetCraftTab;
		public Place TargetPlace;
		public SubeventType TargetSubEvent;
		public string TargetUrl;
	}
}
