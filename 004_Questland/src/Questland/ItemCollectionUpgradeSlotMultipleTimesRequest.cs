/*
 * Builds a request at item/collectionupgradeslot10/ that upgrades one slot of an item collection
 * several times in one call. The constructor maps the equip place to the server's collection
 * string through ServerDictionary once. POSTParams then sends that string with the slot index and
 * the upgrade amount.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemCollectionUpgradeSlotMultipleTimesRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_COLLECTION_NUMBER    = "collectionNO";
        const string TAG_COLLECTION_SLOT_INDEX = "slotNO";
        const string TAG_COLLECTION_UPGRADE_AMOUNT = "amount";
        #endregion

        readonly string _collectionNo;
        readonly int _collectionSlot;
        readonly int _upgradeAmount;

        public ItemCollectionUpgradeSlotMultipleTimesRequest(GearItem.EquipedPlace place, int collectionSlot, int upgradeAmount) : base (true){
            _collectionNo = ServerDictionary.ItemEquipPlace(place);
            _collectionSlot = collectionSlot;
            _upgradeAmount = upgradeAmount;
        }

       public override string URL() {
           return "item/collectionupgradeslot10/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();

           form.AddField(TAG_COLLECTION_NUMBER, _collectionNo);
           form.AddField(TAG_COLLECTION_SLOT_INDEX, _collectionSlot);
           // The amount is passed unchecked, so zero or negative values reach the server as given.
           form.AddField(TAG_COLLECTION_UPGRADE_AMOUNT, _upgradeAmount);

           return form;
       }

    }
}
