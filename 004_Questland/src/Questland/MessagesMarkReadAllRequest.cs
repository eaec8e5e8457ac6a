/*
 * Calls messages/markreadall; POSTParams returns an empty form, so no message ids are sent.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class MessagesMarkReadAllRequest : HTTPRequest {
		public MessagesMarkReadAllRequest() : base() {}

		public override string URL (){
			return "messages/markreadall/";
		}

		public override StoneWWWForm POSTParams (){
			return new StoneWWWForm();
		}
	}
}
