/*
 * Calls the user rating-callback endpoint. It carries no parameters of its own and keeps the base
 * constructor defaults.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class RatingCallbackRequest : HTTPRequest
    {
        public RatingCallbackRequest()
        {
        }

        public override string URL()
        {
            return "user/ratingcallback/";
        }
    }
}
