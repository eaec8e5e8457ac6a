/*
 * Calls the secretcode/setupcode endpoint with no form fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class SecretCodeSetupCodeRequest : HTTPRequest {
		public SecretCodeSetupCodeRequest() : base(true) { }

		public override string URL() {
			return "secretcode/setupcode/";
		}
	}
}
