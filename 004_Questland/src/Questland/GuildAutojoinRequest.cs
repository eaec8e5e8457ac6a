/*
 * Targets the guild auto-join endpoint and marks the request to await the server's reply; it adds
 * no form fields.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class GuildAutojoinRequest : HTTPRequest
    {
        public GuildAutojoinRequest()
        {
            WaitForServerResponse = true;
        }

        public override string URL()
        {
            return "guild/autojoin/";
        }
    }
}
