/*
 * Marks one message as read by posting its uint id as text under the key messageID to the
 * messages/markread endpoint, passing false to AddField.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class MessagesMarkReadRequest : HTTPRequest {
		private const string TAG_MESSAGE_ID = "messageID";
		private readonly uint _messageId;

		public MessagesMarkReadRequest(uint messageId) : base() {
			_messageId = messageId;
		}
		public override string URL (){
			return "messages/markread/";
		}

		public override StoneWWWForm POSTParams (){
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_MESSAGE_ID, _messageId.ToString(), false);
			return _params;
		}
	}
}
