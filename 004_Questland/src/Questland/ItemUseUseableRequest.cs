/*
 * Builds a POST request to the item/useusable endpoint that sends an item id, plus an amount only
 * when one is given. The caller chooses whether the request waits for the server's reply.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class ItemUseUseableRequest : HTTPRequest {
		private const string TAG_ITEM_ID = "itemID";
		private const string TAG_ITEM_AMOUNT = "amount";
		private readonly long _itemId;
		private readonly int _amount;

		public ItemUseUseableRequest(long itemId, int amount = 0, bool waitForResponse = false) : base(true) {
			WaitForServerResponse = waitForResponse;
			_itemId = itemId;
			_amount = amount;
		}

		public override string URL() {
			return "item/useusable/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_ITEM_ID, _itemId.ToString());
			// An amount of zero (the default) or less leaves the field out entirely, so new
			// ItemUseUseableRequest(5) sends only itemID=5.
			if (_amount > 0) {
				_params.AddField(TAG_ITEM_AMOUNT, _amount.ToString());
			}

			return _params;
		}
	}
}
