/*
 * Builds a request at item/drinkpotion/ that drinks a potion item, posting the item ID as itemID.
 * Like the decompose request, it uses the parameterless base constructor and passes false as the
 * third argument of AddField.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemDrinkPotionRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_ITEM_ID    = "itemID";
        #endregion

        readonly long _itemId;

        public ItemDrinkPotionRequest(long itemId) {
            _itemId = itemId;
        }

       public override string URL() {
           return "item/drinkpotion/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField(TAG_ITEM_ID, _itemId.ToString(), false);
           return form;
       }
    }
}
