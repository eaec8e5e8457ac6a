/*
 * Swaps two items between collection slots at "item/swapincollections/". The constructor turns
 * each collection type and slot into one server slot index and sets WaitForServerResponse.
 * POSTParams then sends the two indexes as slot1 and slot2.
 */
using Tornelia.Stone.Network;

namespace Questland {
    /// <summary>
    /// Swap items in collections
    /// </summary>
    public class CollectionSwapItemRequest : HTTPRequest {
        private const string TAG_ITEM_ONE_COLLECTION_SLOT = "slot1";
        private const string TAG_ITEM_TWO_COLLECTION_SLOT = "slot2";
        /// <summary>
        /// This offset is added to Collection2 slot numbers only.
        /// </summary>
        private const int COLLECTION_SLOT_OFFSET = 10;

        readonly int _collectionSlot1, _collectionSlot2;

        public CollectionSwapItemRequest(CollectionsType itemOneCollectionsType, int itemOneCollectionSlot, CollectionsType itemTwoCollectionsType, int itemTwoCollectionSlot)
                : base(true) {
            WaitForServerResponse = true;
            // Each item is converted on its own, so the two items may come from different
            // collections.
            _collectionSlot1 = CalcSlotIndexForServer(itemOneCollectionsType, itemOneCollectionSlot);
            _collectionSlot2 = CalcSlotIndexForServer(itemTwoCollectionsType, itemTwoCollectionSlot);
        }
        public override string URL() {
            return "item/swapincollections/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_ITEM_ONE_COLLECTION_SLOT, _collectionSlot1);
            form.AddField(TAG_ITEM_TWO_COLLECTION_SLOT, _collectionSlot2);
            return form;
        }

        /// <summary>
        /// Only Collection2 is shifted: Collection2 slot 3 becomes 13, while slot 3 of any other
        /// type stays 3.
        /// </summary>
        private int CalcSlotIndexForServer(CollectionsType type, int slot) {
            var index = slot;
            if (type == CollectionsType.Collection2) {
                index += COLLECTION_SLOT_OFFSET;
            }

            return index;
        }
    }
}
