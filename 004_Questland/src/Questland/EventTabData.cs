using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of EventTab, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class EventTabData
	{
		public int EndTimestamp;
		public List<object> EventTabs = new List<object>();
		public List<object> EventTitle = new List<object>();
		public int ExpirationTimestamp;
		public int GraphicID;
		public int Id;
		public bool IsUsingNewEvents;
		public string Name;
		public int PopupGraphicID;
		public int Priority;
		public int StartTimeStamp;
		public int StartTimestamp;
		public List<object> SubEvents = new List<object>();
	}
}
