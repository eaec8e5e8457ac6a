/*
 * Builds a request that sends a guild notification to guild/sendnotification/, posting the
 * constructor's text as the text field and waiting for the server's reply.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class GuildSendNotificationRequest : HTTPRequest {

        readonly string _text;

        public GuildSendNotificationRequest(string text) : base() {
            WaitForServerResponse = true;
            _text = text;
        }

        public override string URL() {
           return "guild/sendnotification/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField("text", _text);
           return form;
       }
    }
}
