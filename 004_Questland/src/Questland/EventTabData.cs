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
		public List<string> EventTitle = new List<string>();
		public double ExpirationTimestamp;
		public int GraphicID;
		public int Id;
		public int Priority;
		public double StartTimestamp;
	}
}
