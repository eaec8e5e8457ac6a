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
		public int GraphicsID;
		public int ID;
		public bool IsEventPopup;
		public NPCType NpcToSet;
		public int PopupGraphicID;
		public string Text;
		public double TimestampToShowIn;
		public string Title;
		public Place VisitPlace;
	}
}
