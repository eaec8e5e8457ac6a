/*
 * Builds a request at item/decompose/ that decomposes one item, posting its ID as itemID. It uses
 * the parameterless base constructor and does not set WaitForServerResponse.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemDecomposeRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_ITEM_ID    = "itemID";
        #endregion

        readonly long _itemId;

        public ItemDecomposeRequest(long itemId) {
            _itemId = itemId;
        }

       public override string URL() {
           return "item/decompose/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField(TAG_ITEM_ID, _itemId.ToString(), false);
           return form;
       }
    }
}
