using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Polls the state of the live duel.
    /// </summary>
    public class RealtimePvpStatusRequest : HTTPRequest
    {
        public RealtimePvpStatusRequest()
        {
        }

        public override string URL()
        {
            return "realtimepvp/status/";
        }
    }
}
