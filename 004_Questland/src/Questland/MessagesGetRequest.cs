/*
 * Fetches messages from the messages/get endpoint and sends no form fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class MessagesGetRequest : HTTPRequest {
		public MessagesGetRequest() : base() { }

		public override string URL() {
			return "messages/get/";
		}
	}
}
