/*
 * Requests a preview of a chest from "chestshop/previewchest/", sending the chest ID under
 * chestID.
 */
using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Chest preview
    /// </summary>
    public class ChestShopPreviewChestRequest : HTTPRequest {
        private const string TAG_CHEST_ID = "chestID";

        private uint _chestID;


        /// <summary>
        /// This constructor is protected, so only subclasses can use it; it leaves the chest ID at
        /// 0 and calls base(true).
        /// </summary>
        protected ChestShopPreviewChestRequest() : base(true) {
        }


        public ChestShopPreviewChestRequest(uint chestID) {
            _chestID = chestID;
        }

        public override string URL() {
            return "chestshop/previewchest/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_CHEST_ID, _chestID.ToString());
            return form;
        }
    }
}
