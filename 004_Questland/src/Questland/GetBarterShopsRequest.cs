using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Fetches the barter shops again; the answer replaces their offers, limits and end times.
    /// </summary>
    public class GetBarterShopsRequest : HTTPRequest {
        public GetBarterShopsRequest() : base(true) {
        }

        public override string URL() {
            return "shops/getbartershops/";
        }
    }
}
