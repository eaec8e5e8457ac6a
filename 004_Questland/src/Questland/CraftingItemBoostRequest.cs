using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Boosts an item by sacrificing duplicates of it, a stack of its parts, or both.
    /// </summary>
    public class CraftingItemBoostRequest : HTTPRequest
    {
        private const string TAG_ITEM_ID = "itemID";
        private const string TAG_SACRIFICED_ITEMS = "items";
        private const string TAG_PART_ID = "partID";
        private const string TAG_PART_AMOUNT = "partAmount";

        private readonly long _itemId;
        private readonly List<long> _sacrificedItems;
        private readonly long _partId;
        private readonly int _partAmount;

        /// <summary>One boost paid with one duplicate.</summary>
        public CraftingItemBoostRequest(long itemId, long sacrificedItemId)
            : this(itemId, new List<long> { sacrificedItemId }, 0, 0)
        {
        }

        /// <summary>Boosts paid with sets of parts only.</summary>
        public CraftingItemBoostRequest(long itemId, long partId, int partAmount)
            : this(itemId, new List<long>(), partId, partAmount)
        {
        }

        /// <summary>One boost per duplicate given.</summary>
        public CraftingItemBoostRequest(long itemId, List<long> sacrificedItems)
            : this(itemId, sacrificedItems, 0, 0)
        {
        }

        public CraftingItemBoostRequest(long itemId, List<long> sacrificedItems, long partId, int partAmount) : base(true)
        {
            WaitForServerResponse = true;
            _itemId = itemId;
            _sacrificedItems = sacrificedItems ?? new List<long>();
            _partId = partId;
            _partAmount = partAmount;
        }

        public override string URL()
        {
            return "crafting/boost/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _itemId);
            if (_sacrificedItems.Count > 0)
                form.AddField(TAG_SACRIFICED_ITEMS, string.Join(",", _sacrificedItems));
            // Parts are sent only when some sets of them are paid.
            if (_partId > 0 && _partAmount > 0)
            {
                form.AddField(TAG_PART_ID, _partId);
                form.AddField(TAG_PART_AMOUNT, _partAmount);
            }
            return form;
        }
    }
}
