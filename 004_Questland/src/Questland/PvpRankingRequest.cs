/*
 * Fetches the PvP ranking through its endpoint path and sends no request-specific fields.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class PvpRankingRequest : HTTPRequest
    {
        public PvpRankingRequest()
        {
        }

        public override string URL()
        {
            return "rankings/getpvpranking/";
        }
    }
}
