using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Info, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class InfoData
	{
		public int EndTimestamp;
		public List<object> EventTabs = new List<object>();
		public int GraphicsID;
		public int ID;
		public int Id;
		public bool IsEventPopup;
		public bool IsUsingNewEvents;
		public string Name;
		public NPCType NpcToSet;
		public int PopupGraphicID;
		public int StartTimeStamp;
		public List<object> SubEvents = new List<object>();
		public string Text;
		public double TimestampToShowIn;
		public string Title;
		public Place VisitPlace;
	}
}
