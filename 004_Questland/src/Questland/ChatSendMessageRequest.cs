/*
 * Sends a chat message to "chat/sendmessage/" with the target ID, kind and text.
 */
using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Chat message.
    /// </summary>
    public class ChatSendMessageRequest : HTTPRequest {
        private readonly int _targetID;
        private readonly string _kind;
        private readonly string _message;


        public ChatSendMessageRequest(int targetID, string kind, string message) : base(true) {
            _targetID = targetID;
            _kind = kind;
            _message = message;
        }

        public override string URL() {
            return "chat/sendmessage/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();

            form.AddField("target_id", _targetID, false);
            // A null kind or message becomes an empty string, so both fields are always present.
            // kind uses the AddField overload without the false argument, unlike the other two
            // fields.
            form.AddField("kind", _kind ?? string.Empty);
            form.AddField("msg", _message ?? string.Empty, false);

            return form;
        }

    }
}
