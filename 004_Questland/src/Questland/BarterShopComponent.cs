/*
 * Read-only view of one barter offer's total and daily use counts.
 */
using Tornelia.Stone;
using Tornelia.Stone.Network;

namespace Questland
{
	public class BarterShopComponent: DataObject<BarterShopComponentData>
	{
		public long ID{get{return Data.ID;}}
		public int Uses{get{return Data.Uses;}}
		public int DailyUses{get{return Data.DailyUses;}}
	}
}
