/*
 * Sends a store purchase confirmation to the payments/androidconfirm endpoint. The constructor
 * copies its inputs into read-only fields. Each call to POSTParams builds a new form from those
 * fields: zero or more product sub-ids, then the transaction data, which is always present, then
 * product, price and currency when each is set.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland {
	public class PaymentsAndroidConfirmRequest : HTTPRequest {
		private const string TAG_TRANSACTION_DATA = "transaction_data";
		private const string TAG_PRODUCTS_SUBID = "products_subids";
		private const string TAG_PRODUCT = "product";
		private const string TAG_PRICE = "price";
		private const string TAG_CURRENCY = "currency";

		private readonly string _transactionID;
		private readonly string _transactionData;
		private readonly List<int> _subIDs;
		private readonly string _product;
		private readonly string _price;
		private readonly string _currency;


		public PaymentsAndroidConfirmRequest(string transactionData, List<int> subIDs, 
		                                     string product, string price, string currency) : base(true) {
			_transactionData = transactionData;
			if (subIDs != null) {
				// The list is copied, so later edits to the caller's list do not change what is
				// sent; a null list stays null, and POSTParams then adds no sub-ids.
				_subIDs = new List<int>(subIDs);
			}
			_product = product;
			_price = price;
			_currency = currency;
		}

		public override string URL() {
			return "payments/androidconfirm/";
		}

		public override StoneWWWForm POSTParams() { 
			StoneWWWForm _params = new StoneWWWForm();
			if (_subIDs != null) {
				for (int i = 0; i < _subIDs.Count; i++) {
					// Each id is added under the same key, products_subids[], in list order, so
					// ids {3, 7} add two fields with that name.
					_params.AddField(TAG_PRODUCTS_SUBID + "[]", _subIDs[i].ToString());			
				}
			}
			// The transaction data field is always present and is sent as an empty string when
			// null.
			_params.AddField(TAG_TRANSACTION_DATA, _transactionData??string.Empty);
			// Product, price and currency are each left out when null or empty, so only the values
			// given are sent.
			if (!string.IsNullOrEmpty(_product)) {
				_params.AddField(TAG_PRODUCT, _product);
			}
			if (!string.IsNullOrEmpty(_price)) {
				_params.AddField(TAG_PRICE, _price);
			}
			if (!string.IsNullOrEmpty(_currency)) {
				_params.AddField(TAG_CURRENCY, _currency);
			}

			return _params;
		}
	}
	
	
}
