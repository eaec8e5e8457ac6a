/*
 * Posts one message id, held as a long, to the messages/collect endpoint under the key messageID,
 * passing false to AddField.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class MessagesCollectRequest : HTTPRequest {
		private const string TAG_MESSAGE_ID = "messageID";
		private readonly long _messageId;

		public MessagesCollectRequest(long messageId) : base() {
			_messageId = messageId;
		}

		public override string URL (){
			return "messages/collect/";
		}

		public override StoneWWWForm POSTParams (){
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_MESSAGE_ID, _messageId.ToString(), false);
			return _params;
		}
	}
}
