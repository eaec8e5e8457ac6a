/*
 * Builds a POST to item/unlockcollectionslot/ carrying one field, the collection number, and sets
 * WaitForServerResponse to true in the constructor.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Unlocks the next slot of a collection, paying its unlock currency.
    /// </summary>
    public class CollectionUnlockSlotRequest : HTTPRequest
    {
        private const string TAG_COLLECTION = "collectionNO";

        private readonly CollectionsType _collection;

        public CollectionUnlockSlotRequest(CollectionsType collection) : base(true)
        {
            WaitForServerResponse = true;
            _collection = collection;
        }

        public override string URL()
        {
            return "item/unlockcollectionslot/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            // Only Collection2 maps to 2; every other CollectionsType value, whatever it is, is
            // sent as 1.
            form.AddField(TAG_COLLECTION, _collection == CollectionsType.Collection2 ? 2 : 1);
            return form;
        }
    }
}
