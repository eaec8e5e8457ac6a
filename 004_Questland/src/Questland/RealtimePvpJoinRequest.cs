/*
 * Asks to join realtime PvP through its endpoint path and supplies no form fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class RealtimePvpJoinRequest : HTTPRequest
    {
        public RealtimePvpJoinRequest()
        {
        }

        public override string URL()
        {
            return "realtimepvp/join/";
        }
    }
}
