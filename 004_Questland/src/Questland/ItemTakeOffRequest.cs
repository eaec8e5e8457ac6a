/*
 * Builds a request at item/takeoff/ that unequips an item, posting its ID as itemID and waiting
 * for the server's reply. Unlike ItemPutOnRequest, it sends no collection or slot.
 */
using Tornelia.Stone.Network;

namespace Questland {

    public class ItemTakeOffRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_ITEM_ID    = "itemID";
        #endregion

        readonly long _itemId;

        public ItemTakeOffRequest(long itemId) : base (true) {
            WaitForServerResponse = true;
            _itemId = itemId;
        }

       public override string URL() {
           return "item/takeoff/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField(TAG_ITEM_ID, _itemId.ToString());
           return form;
       }
    }
}
