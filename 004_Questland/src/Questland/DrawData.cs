using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Draw, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class DrawData
	{
		public List<object> BeltItems = new List<object>();
		public List<object> ExtraItems = new List<object>();
		public ItemData MainItem;
	}
}
