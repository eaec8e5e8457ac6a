/*
 * Keeps BarterShopComponent records keyed by their ID. Offers look up their own ID here;
 * GetComponent returns null when no record exists, and offers count that as zero uses.
 */
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
	public class BarterShopComponents: DictionaryMultiDataContainer<BarterShopComponent, BarterShopComponentData>
	{
		protected override bool AreSame(BarterShopComponentData a, BarterShopComponentData b){return a.ID==b.ID;}
		protected override BarterShopComponent Create(BarterShopComponentData data){
			return DataObject<BarterShopComponentData>.Create<BarterShopComponent>(data);
		}

		public BarterShopComponent GetComponent(long id)
		{
			BarterShopComponent component;
			DictObjects.TryGetValue(id, out component);

			return component;
		}

		protected override long DataKey (BarterShopComponentData data)
		{
			return data.ID;
		}
	}
}
