/*
 * Mirrors the signed purchase JSON stored in Payload.Data, so JsonConvert maps its camelCase keys
 * onto these fields. Payload copies four of them, with its own signature, into
 * AndroidPurchaseVerificationObject.
 */
using Newtonsoft.Json;

namespace Questland {
	[System.Serializable]
	public class AndroidSignedDataResponse {
		[JsonProperty(PropertyName = "purchaseToken")]
		public string PurchaseToken;

		[JsonProperty(PropertyName = "orderId")]
		public string OrderId;

		[JsonProperty(PropertyName = "packageName")]
		public string PackageName;

		[JsonProperty(PropertyName = "productId")]
		public string ProductId;

		[JsonProperty(PropertyName = "purchaseTime")]
		public long PurchaseTime;

		[JsonProperty(PropertyName = "purchaseState")]
		public int PurchaseState;

		[JsonProperty(PropertyName = "developerPayload")]
		public string DeveloperPayload;

		[JsonProperty(PropertyName = "autoRenewing")]
		public bool IsAutoRenewing;
	}
}
