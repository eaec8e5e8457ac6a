/*
 * Posts to "chat/void/"; it overrides only the URL and takes no constructor arguments.
 */
using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Chat VoidRequest.
    /// </summary>
    public class ChatVoidRequest : HTTPRequest {
        public ChatVoidRequest() {
        }

        public override string URL() {
            return "chat/void/";
        }
    }
}
