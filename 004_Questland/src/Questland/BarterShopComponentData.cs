using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of BarterShopComponent, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BarterShopComponentData
	{
		public int DailyUses;
		public long ID;
		public int Uses;
	}
}
