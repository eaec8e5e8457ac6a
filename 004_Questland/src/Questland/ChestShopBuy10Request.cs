namespace Questland {
    /// <summary>
    /// Chest shop buy multiple chests.
    /// </summary>
    public class ChestShopBuy10Request : ChestShopBuyRequest {
        /// <summary>
        /// This inherits the premium method and the chest field and changes only the endpoint.
        /// </summary>
        public ChestShopBuy10Request(uint chestId) : base(chestId) {
        }

        public override string URL() {
            return "chestshop/buy10/";
        }
    }
}
