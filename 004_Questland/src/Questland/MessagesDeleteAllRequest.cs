/*
 * Calls messages/deleteall; POSTParams returns a new empty form each time, so the request has no
 * fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class MessagesDeleteAllRequest : HTTPRequest {
		public MessagesDeleteAllRequest(): base() {}
		public override string URL (){
			return "messages/deleteall/";
		}
		public override StoneWWWForm POSTParams (){
			return new StoneWWWForm();
		}
	}

}
