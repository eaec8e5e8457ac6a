using Tornelia.Stone.Network;

namespace Questland {
    /// <summary>
    /// The player buys energy.
    /// POST user/buyenergy/
    /// </summary>
    public class BuyEnergyRequest : HTTPRequest {

        /// <summary>
        /// It sends no fields and uses the base default.
        /// </summary>
        public BuyEnergyRequest() {
        }

        public override string URL() {
            return "user/buyenergy/";
        }
    }
}
