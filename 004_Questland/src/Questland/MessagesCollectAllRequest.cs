/*
 * Calls messages/collectall; POSTParams returns a fresh empty form, so the request carries no
 * fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class MessagesCollectAllRequest : HTTPRequest {
		public MessagesCollectAllRequest() : base() {}

		public override string URL (){
			return "messages/collectall/";
		}

		public override StoneWWWForm POSTParams (){
			return new StoneWWWForm();
		}
	}
}
