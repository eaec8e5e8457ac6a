/*
 * Builds a request at item/takeoffeventmulslot/ that removes an item from an event slot and waits
 * for the reply. It sends only the item ID, while the matching put-on request also sends a row and
 * a slot.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemTakeOffEventMulSlot : HTTPRequest {
        // Pre-Defined tag names
        const string TAG_ITEM_ID = "item_id";

        readonly long _itemId;

        public ItemTakeOffEventMulSlot(long itemId) : base (true) {
            WaitForServerResponse = true;

            _itemId = itemId;
        }

        public override string URL() {
            return "item/takeoffeventmulslot/";
        }

        public override StoneWWWForm POSTParams() {
            StoneWWWForm form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _itemId.ToString());

            return form;
        }
    }
}
