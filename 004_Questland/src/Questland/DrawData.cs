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
		public List<ItemData> BeltItems = new List<ItemData>();
		public List<ItemData> ExtraItems = new List<ItemData>();
		public ItemData MainItem;
	}
}
