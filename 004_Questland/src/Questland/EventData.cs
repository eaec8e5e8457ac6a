using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Event, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class EventData
	{
		public int EndTimestamp;
		public List<object> EventTabs = new List<object>();
		public int Id;
		public bool IsUsingNewEvents;
		public string Name;
		public int PopupGraphicID;
		public int StartTimeStamp;
		public List<object> SubEvents = new List<object>();
	}
}
