/*
 * Exposes a draw's data as gear items: the main item, plus belt and extra items, each rebuilt into
 * a new list on every read.
 */
using Tornelia.Stone.Network;
using System.Collections.Generic;

namespace Questland
{
	public class Draw : DataObject<DrawData>
	{
		public GearItem MainItem
		{
			get
			{
				return DataObject<ItemData>.Create<GearItem>(Data.MainItem);
			}
		}

		public List<GearItem> BeltItems
		{
			get
			{
				List<GearItem> list = new List<GearItem>();
				for (int i = 0, count = Data.BeltItems.Count; i < count; i++)
				{
					var item = Data.BeltItems[i];

					// Null slots are dropped, so indexes in the returned list may not match those
					// in the data.
					if (item != null)
					{
						list.Add(DataObject<ItemData>.Create<GearItem>(item));
					}
				}

				return list;
			}
		}

		public List<GearItem> ExtraItems
		{
			get
			{
				List<GearItem> list = new List<GearItem>();

				for (int i = 0, count = Data.ExtraItems.Count; i < count; i++)
				{
					var item = Data.ExtraItems[i];

					if (item != null)
					{
					   list.Add(DataObject<ItemData>.Create<GearItem>(item));
					}
				}

				return list;
			}
		}
	}
}
