/*
 * Builds a request at item/opengiftbox/ that opens a gift box item one or more times. It sends the
 * item ID and the open count, and waits for the server's reply.
 */
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland {
    public class ItemOpenGiftboxRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_ITEM_ID    = "itemID";
        const string TAG_AMOUNT = "ntimes";
        #endregion

        readonly long _itemId;
        readonly int _amount;

        public ItemOpenGiftboxRequest(long itemId, int amount = 1) : base (true) {
            WaitForServerResponse = true;
            _itemId = itemId;
            // The count is clamped to the range 1 through 10: 0 or -3 become 1, 25 becomes 10, and
            // 4 stays 4.
            _amount = Mathf.Clamp(amount, 1, 10);
        }

        public override string URL() {
            return "item/opengiftbox/";
        } 

        public override StoneWWWForm POSTParams() {
            StoneWWWForm form = new StoneWWWForm();
            form.AddField(TAG_ITEM_ID, _itemId.ToString());
            form.AddField(TAG_AMOUNT, _amount.ToString());
            return form;
        }
    }
}
