/*
 * POSTs the given item IDs to shops/sell/ as repeated itemIDs[] form fields, one per ID.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class ShopSellRequest : HTTPRequest
	{
		protected const string TAG_SHOP_ITEM_ID = "itemIDs";

		private readonly List<long> _itemIDs;

		public ShopSellRequest(List<long> itemIDs) : base(true)
		{
			// Copies the caller's list, so later changes to it don't alter this request; a null
			// list gives an empty one.
			_itemIDs = new List<long>();

			if (itemIDs != null)
			{
				for (int i = 0; i < itemIDs.Count; i++)
					_itemIDs.Add(itemIDs[i]);
			}
		}

		public override string URL()
		{
			return "shops/sell/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();

			if (_itemIDs != null)
			{
				for (int i = 0; i < _itemIDs.Count; i++)
					form.AddField("itemIDs[]", _itemIDs[i].ToString(), false);
			}

			return form;
		}
	}
}
