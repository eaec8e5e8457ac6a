/*
 * Calls the test/ping endpoint with no form fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PingRequest : HTTPRequest {
		public PingRequest() : base() { }

		public override string URL() {
			return "test/ping/";
		}
	}
}
