/*
 * Pages through chat history at "chat/lazyload/". The target ID is always sent, kind and a
 * starting timestamp only when given, and a direction flag picks older or newer messages.
 */
using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Lazy load ascending and descending.
    /// </summary>
    internal class ChatLazyLoadRequest : HTTPRequest {
        private readonly int _targetID;
        private readonly string _kind;
        private readonly string _timestamp;
        private readonly bool _older;


        public ChatLazyLoadRequest(int targetID, string kind, string timestamp, bool older) {
            _targetID = targetID;
            _kind = kind;
            _timestamp = timestamp;
            _older = older;
        }

        public override string URL() {
            return "chat/lazyload/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();

            form.AddField("target_id", _targetID, false);

            // A null or empty kind leaves this field out.
            if (!string.IsNullOrEmpty(_kind)) {
                form.AddField("kind", _kind, false);
            }

            // The timestamp is passed through as a string, unparsed, under from_uts.
            if (!string.IsNullOrEmpty(_timestamp)) {
                form.AddField("from_uts", _timestamp, false);
            }

            // older = true sends dir = -1, and false sends dir = 1.
            form.AddField("dir", _older ? -1 : 1, false);

            return form;
        }

    }
}
