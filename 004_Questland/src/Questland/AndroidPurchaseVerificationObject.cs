/*
 * Holds the order ID, product ID, purchase time, signature and purchase token of one purchase;
 * Payload fills it from the parsed receipt JSON plus its own separate signature.
 */
using Newtonsoft.Json;

namespace Questland {
	[System.Serializable]
	public class AndroidPurchaseVerificationObject {
		[JsonProperty(PropertyName = "orderId")]
		public string OrderId;

		[JsonProperty(PropertyName = "productId")]
		public string ProductId;

		[JsonProperty(PropertyName = "purchaseTime")]
		public long PurchaseTime;

		[JsonProperty(PropertyName = "signature")]
		public string Signature;

		[JsonProperty(PropertyName = "purchaseToken")]
		public string PurchaseToken;
	}
}
