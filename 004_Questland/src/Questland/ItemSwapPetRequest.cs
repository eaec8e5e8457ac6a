/*
 * Builds a request at item/swappet/ that swaps a pet item into a group, posting item_id and group
 * as strings with false as the third argument of AddField. It uses the parameterless base
 * constructor and does not set WaitForServerResponse.
 */
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland {

    public class ItemSwapPetRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_ITEM_ID = "item_id";
        const string TAG_GROUP = "group";
        #endregion

        readonly long _itemId;
        readonly int _group;


        public ItemSwapPetRequest(long itemId, int group) {
            _itemId = itemId;
            _group = group;
        }

       public override string URL() {
           return "item/swappet/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField(TAG_ITEM_ID, _itemId.ToString(), false);
           form.AddField(TAG_GROUP, _group.ToString(), false);
           return form;
       }
    }
}
