/*
 * Builds a new list of gear items from the preview's item entries on each read, leaving out null
 * entries.
 */
using System.Collections.Generic;

namespace Questland
{
	using Tornelia.Stone.Network;
	using Tornelia.Stone.Extensions;

	public class SpinPreview : DataObject<SpinPreviewData>
	{
		public List<GearItem> ItemsInSpin
		{
			get
			{
				var list = new List<GearItem>();

				foreach (var item in Data.ItemsInSpin.Each())
				{
					if (item != null)
						list.Add(DataObject<ItemData>.Create<GearItem>(item));
				}

				return list;
			}
		}
	}
}
