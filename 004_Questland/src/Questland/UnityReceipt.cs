/*
 * Holds a store receipt whose Payload string is JSON. GetAndroidPayload parses it into a Payload
 * once and caches it; on failure it returns null and retries next call.
 */
using Newtonsoft.Json;
using Tornelia.Stone;

namespace Questland {
	[System.Serializable]
	public class UnityReceipt {
		public string Store;
		public string TransactionID;
		public string Payload;
	
		private Payload _androidPayload;
		public Payload GetAndroidPayload() {
			if (_androidPayload != null) {
				return _androidPayload;
			}
			try {
				_androidPayload = JsonConvert.DeserializeObject<Payload>(Payload);
			} catch {
				GLog.Error("Exception was catched can't deserialize android payload");
			}
			return _androidPayload;
		}
	}
}
