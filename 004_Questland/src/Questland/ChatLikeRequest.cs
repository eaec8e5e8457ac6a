/*
 * Posts a vote on a chat message to "chat/like/". The target, message ID and vote are always sent,
 * while kind and the message timestamp are sent only when non-empty.
 */
using Tornelia.Stone.Network;

namespace Questland {
    /// <summary>
    /// Chat like.
    /// </summary>
    internal class ChatLikeRequest : HTTPRequest {
        private readonly int _targetID;
        private readonly string _kind;
        private readonly int _messageID;
        private readonly string _messgeTimestamp;
        /// <summary>
        /// The vote is stored as given; nothing here limits its range.
        /// </summary>
        private readonly int _vote;

        public ChatLikeRequest(int targetID, string kind, int messageID, string messgeTimestamp, int vote) : base(true) {
            _targetID = targetID;
            _kind = kind;
            _messageID = messageID;
            _messgeTimestamp = messgeTimestamp;
            _vote = vote;
        }

        public override string URL() {
            return "chat/like/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();

            form.AddField("target_id", _targetID, false);

            // kind is optional here, just as in the lazy-load request.
            if (!string.IsNullOrEmpty(_kind)) {
                form.AddField("kind", _kind, false);
            }

            form.AddField("msg_id", _messageID, false);

            // A null or empty timestamp drops msg_uts, while msg_id is still sent.
            if (!string.IsNullOrEmpty(_messgeTimestamp)) {
                form.AddField("msg_uts", _messgeTimestamp, false);
            }

            form.AddField("vote", _vote, false);

            return form;
        }
    }
}
