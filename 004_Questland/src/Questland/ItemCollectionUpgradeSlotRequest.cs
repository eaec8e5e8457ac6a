/*
 * Builds a request at item/collectionupgradeslot/ that upgrades one slot of an item collection.
 * The constructor maps the equip place to its server collection string through ServerDictionary.
 * That string is posted as collectionNO, with the slot index as slotNO.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemCollectionUpgradeSlotRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_COLLECTION_NUMBER    = "collectionNO";
        const string TAG_COLLECTION_SLOT_INDEX = "slotNO";
        #endregion

        readonly string _collectionNo;
        readonly int _collectionSlot;

        public ItemCollectionUpgradeSlotRequest(GearItem.EquipedPlace place, int collectionSlot) : base (true){
            _collectionNo = ServerDictionary.ItemEquipPlace(place);
            _collectionSlot = collectionSlot;
        }

       public override string URL() {
           return "item/collectionupgradeslot/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();

           form.AddField(TAG_COLLECTION_NUMBER, _collectionNo);
           // The slot index goes through the int overload of AddField, with no range check.
           form.AddField(TAG_COLLECTION_SLOT_INDEX, _collectionSlot);

           return form;
       }

    }
}
