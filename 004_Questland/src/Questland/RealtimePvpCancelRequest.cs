/*
 * Sends a cancel to the realtime PvP endpoint with no extra fields, keeping the base constructor
 * defaults.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class RealtimePvpCancelRequest : HTTPRequest
    {
        public RealtimePvpCancelRequest()
        {
        }

        public override string URL()
        {
            return "realtimepvp/cancel/";
        }
    }
}
