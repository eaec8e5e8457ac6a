/*
 * Holds a receipt's signature and its signed JSON and turns them into an
 * AndroidPurchaseVerificationObject. The JSON is parsed into AndroidSignedDataResponse on first
 * use and cached in _data; the signature comes from this object, not the JSON.
 */
using Newtonsoft.Json;
using System;
using Tornelia.Stone;

namespace Questland {
	[System.Serializable]
	public class Payload {
		[JsonProperty(PropertyName = "signature")]
		public string Signature;

		[JsonProperty(PropertyName = "json")]
		public string Data;

		private AndroidSignedDataResponse _data;

		public AndroidPurchaseVerificationObject GetPurchaseVerificationObject() {
			if (string.IsNullOrEmpty(Data)) {
				GLog.Error("Can't get purchase verification object because Data field is null");
				return null;
			}
			// A failed parse leaves _data null, so the next call tries again.
			if (_data is null) {
				try {
					_data = JsonConvert.DeserializeObject<AndroidSignedDataResponse>(Data);
				} catch (Exception e) {
					GLog.Error("Cannot deserialize AndroidSignedDataResponse", "Exception that was thrown: " + e);
					return null;
				}
			}
			return new AndroidPurchaseVerificationObject() {
				OrderId = _data.OrderId,
				ProductId = _data.ProductId,
				PurchaseTime = _data.PurchaseTime,
				PurchaseToken = _data.PurchaseToken,
				Signature = Signature
			};
		}
	}
}
