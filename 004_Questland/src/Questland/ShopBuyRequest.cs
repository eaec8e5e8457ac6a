/*
 * Buys from a shop slot by posting the shop's server name, the slot and the amount; the amount
 * defaults to 1.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class ShopBuyRequest : HTTPRequest {
		protected const string TAG_SHOP_ITEM_TYPE = "type";
		protected const string TAG_SHOP_SLOT = "slot";
		protected const string TAG_SHOP_AMOUNT = "amount";

		private readonly ShopType _type;
		private readonly int _slot;
		private readonly int _amount;

		public ShopBuyRequest(ShopType type, int slot, int amount = 1) : base(true) {
			_type = type;
			_slot = slot;
			_amount = amount;
		}

		public override string URL() {
			return "shops/buy/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();			
			// The shop name is looked up through ServerDictionary.GetShopName on every call to
			// POSTParams; slot and amount are passed as ints with true as the third argument.
			_params.AddField(TAG_SHOP_ITEM_TYPE, ServerDictionary.GetShopName(_type));
			_params.AddField(TAG_SHOP_SLOT, _slot, true);
			_params.AddField(TAG_SHOP_AMOUNT, _amount, true);

			return _params;
		}
	}
}
