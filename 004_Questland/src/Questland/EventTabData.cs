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
		public List<object> EventTitle = new List<object>();
		public int ExpirationTimestamp;
		public int GraphicID;
		public int Id;
		public int Priority;
		public int StartTimestamp;
	}
}
