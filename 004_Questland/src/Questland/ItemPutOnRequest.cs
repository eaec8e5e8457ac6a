/*
 * Builds a request at item/puton/ that equips an item into a collection and waits for the reply.
 * The constructor maps the place to its server collection string. A slot index is sent only when
 * one was given.
 */
using Tornelia.Stone.Network;

namespace Questland {

    public class ItemPutOnRequest : HTTPRequest {
        // Pre-Defined tag names
        const string TAG_COLLECTION_NUMBER = "collectionNO";
        const string TAG_ITEM_ID = "itemID";
        const string TAG_COLLECTION_SLOT_INDEX = "slotNO";

        readonly long _itemId;
        readonly string _collectionNo;
        readonly int _collectionSlot;

        public ItemPutOnRequest(long itemId, GearItem.EquipedPlace place, int collectionSlot = -1) : base (true) {
            WaitForServerResponse = true;

            _itemId = itemId;
            _collectionNo = ServerDictionary.ItemEquipPlace(place);
            _collectionSlot = collectionSlot;
        }

       public override string URL() {
           return "item/puton/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();

           form.AddField(TAG_ITEM_ID, _itemId.ToString());
           form.AddField(TAG_COLLECTION_NUMBER, _collectionNo);
           // Only positive indexes are sent: the default -1 and also 0 leave slotNO out, while 3
           // adds slotNO=3.
           if (_collectionSlot > 0)
               form.AddField(TAG_COLLECTION_SLOT_INDEX, _collectionSlot);

           return form;
       }

    }
}
