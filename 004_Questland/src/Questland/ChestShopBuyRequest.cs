using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// POST chestshop/buy/
    ///   - chestID
    /// The success message of shop/buy response will contain the new chest ID
    /// The success message of shop/buy10 response will contain three chest IDs like this:
    /// <shopproduct id="111" item="0" item_premiumval="110" cost="400" stock="-1" has_rand_cost="0" ishighlighted="0" highlightedtext="" premiumcurrency="0" max_purchased="0" rand_cost="" payment_usd="" payment_eur="" itype="id2" idata="2" chestid="0" chestids="183,187,191">
    /// 
    /// </summary>
    public class ChestShopBuyRequest : HTTPRequest {
        // parameters fields
        private const string TAG_CHEST_ID = "chestID";
        private const string TAG_METHOD = "method";
        private const string TAG_METHOD_FREE = "free";
        private const string TAG_METHOD_KEY = "key";
        private const string TAG_METHOD_PREMIUM = "premium";
        readonly uint _chestId;
        readonly string _buyMethod; 


        /// <summary>
        /// Without flags the method defaults to premium.
        /// </summary>
        public ChestShopBuyRequest(uint chestId) : base(true) {
            _chestId = chestId;
            _buyMethod = TAG_METHOD_PREMIUM;
        }

        public ChestShopBuyRequest(uint chestId, bool forFree, bool byKey) : base(true) {
            _chestId = chestId;

            // Free takes priority over key when both flags are set.
            if (forFree) {
                _buyMethod = TAG_METHOD_FREE;
            } else if (byKey) {
                _buyMethod = TAG_METHOD_KEY;
            } else {
                _buyMethod = TAG_METHOD_PREMIUM;
            }
        }

        public override string URL() {        
            return "chestshop/buy/";
        }
        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_CHEST_ID, _chestId.ToString());

            // Every constructor sets a method, so this branch always adds it.
            if (!string.IsNullOrEmpty(_buyMethod)) {
                form.AddField(TAG_METHOD, _buyMethod);
            }

            return form;
        }
    }
}
