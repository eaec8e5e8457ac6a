/*
 * Posts a barter-shop exchange to "shops/bartershopbuy/", sending the shop ID and component ID
 * from the constructor as decimal strings.
 */
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// The player wants to exchange something for another valuable thing.
    /// </summary>
    public class BarterShopBuyRequest : HTTPRequest {
        private const string TAG_SHOP_ID = "shopID";
        private const string TAG_COMPONENT_ID = "componentID";
        readonly long _shopID;
        readonly long _componentID;


        public BarterShopBuyRequest(long shopID, long componentID) : base(true) {
            // This is set in the constructor, so every instance of this request has
            // WaitForServerResponse on.
            WaitForServerResponse = true;
            _shopID = shopID;
            _componentID = componentID;
        }

        public override string URL() {
            return "shops/bartershopbuy/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_SHOP_ID, _shopID.ToString());
            form.AddField(TAG_COMPONENT_ID, _componentID.ToString());
            return form;
        }

    }
}
