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
		public double EndTimestamp;
		public List<EventTabData> EventTabs = new List<EventTabData>();
		public int Id;
		public bool IsUsingNewEvents;
		public string Name;
		public int PopupGraphicID;
		public double StartTimeStamp;
		public List<SubEventData> SubEvents = new List<SubEventData>();
	}
}
