using Tornelia.Stone.Network;
using System.Collections.Generic;
//Request: (POST)
//http://localhost:8000/item/sendgiftbox/
// item_id -> itemID
// hero_ids[] -> HeroID
// amounts[] -> Count
namespace Questland
{
    /// <summary>
    /// Sends gift boxes to several heroes in one request.
    /// </summary>
    public class ItemSendGiftBoxRequest : HTTPRequest
    {
        private readonly Dictionary<int, int> _heroIdToAmount;
        private readonly long _itemId;

        /// <summary>
        /// heroID to count (Amount of Hero Essences)
        /// </summary>
        /// <param name="heroIdToAmount">Dictionary Key HeroID; Value Amount</param>
        /// <param name="itemId">Item ID of Hero Essences</param>
        public ItemSendGiftBoxRequest(Dictionary<int, int> heroIdToAmount, long itemId) : base(true)
        {
            _itemId = itemId;
            _heroIdToAmount = heroIdToAmount;
        }

        public override string URL()
        {
            return "item/sendgiftbox/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            // The item id is cast from long to int, so ids above int.MaxValue would overflow.
            form.AddField("item_id", (int)_itemId, false);
            // Each pair adds one hero_ids[] entry and one amounts[] entry, so the two arrays stay
            // index-aligned. An empty dictionary sends only the item id.
            foreach (var kvp in _heroIdToAmount)
            {
                form.AddField("hero_ids[]", kvp.Key);
                form.AddField("amounts[]", kvp.Value);
            }

            return form;
        }
    }
}
