/*
 * Requests the PvP opponent list. The endpoint path alone identifies the call, and no form fields
 * are defined here.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class PvpFindOpponentsRequest : HTTPRequest
    {
        public PvpFindOpponentsRequest()
        {
        }

        public override string URL()
        {
            return "pvp/findopponents/";
        }
    }
}
