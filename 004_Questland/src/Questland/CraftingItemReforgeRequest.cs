/*
 * Builds the reforge request for an item: the constructor stores the item id, the payment choice
 * and the attempt count, and POSTParams writes all three as form fields for the crafting/reforge
 * endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Rolls new reforge stats for an item, for the given number of attempts paid with reforge points or premium currency.
    /// </summary>
    public class CraftingItemReforgeRequest : HTTPRequest
    {
        private const string TAG_ITEM_ID = "itemID";
        private const string TAG_PREMIUM = "premium";
        private const string TAG_ATTEMPTS = "attempts";

        private readonly long _itemId;
        private readonly bool _forPremium;
        private readonly int _attempts;

        public CraftingItemReforgeRequest(long itemId, bool forPremium, int attempts) : base(true)
        {
            WaitForServerResponse = true;
            _itemId = itemId;
            _forPremium = forPremium;
            _attempts = attempts;
        }

        public override string URL()
        {
            return "crafting/reforge/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _itemId);
            // The flag goes as a number: forPremium true sends premium=1, false sends premium=0.
            form.AddField(TAG_PREMIUM, _forPremium ? 1 : 0);
            // The attempt count is sent exactly as passed to the constructor.
            form.AddField(TAG_ATTEMPTS, _attempts);
            return form;
        }
    }
}
