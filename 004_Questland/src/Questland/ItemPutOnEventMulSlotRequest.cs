/*
 * Builds a request at item/putoneventmulslot/ that equips an item into an event position given by
 * a row and a slot number. It waits for the server's reply.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemPutOnEventMulSlotRequest : HTTPRequest {
        // Pre-Defined tag names
        const string TAG_ITEM_ID = "item_id";
        const string TAG_ROW_NR = "row_no";
        const string TAG_SLOT_NR = "slot_no";

        readonly long _itemId;
        readonly int _rowNr;
        readonly int _slotNr;

        /// <summary>
        /// The rowId parameter is stored as the row number, and all three values are later sent as
        /// decimal strings without range checks.
        /// </summary>
        public ItemPutOnEventMulSlotRequest(long itemId, int rowId, int slotNr) : base (true) {
            WaitForServerResponse = true;

            _itemId = itemId;
            _rowNr = rowId;
            _slotNr = slotNr;
        }

        public override string URL() {
            return "item/putoneventmulslot/";
        }

        public override StoneWWWForm POSTParams() {
            StoneWWWForm form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _itemId.ToString());
            form.AddField(TAG_ROW_NR, _rowNr.ToString());
            form.AddField(TAG_SLOT_NR, _slotNr.ToString());

            return form;
        }
    }
}
