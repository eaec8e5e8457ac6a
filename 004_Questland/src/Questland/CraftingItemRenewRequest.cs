using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Breaks an item down: into parts, or renewed with a token currency item.
    /// </summary>
    public class CraftingItemRenewRequest : HTTPRequest
    {
        private const string TAG_ITEM_ID = "itemID";
        private const string TAG_CURRENCY_ID = "currencyID";
        private const string TAG_FOR_PARTS = "parts";

        private readonly long _itemId;
        private readonly long _currencyId;
        private readonly bool _forParts;

        public CraftingItemRenewRequest(long itemId, long currencyId, bool forParts) : base(true)
        {
            WaitForServerResponse = true;
            _itemId = itemId;
            _currencyId = currencyId;
            _forParts = forParts;
        }

        public override string URL()
        {
            return "crafting/renew/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _itemId);
            // No token is sent when the item is broken into parts without one.
            if (_currencyId > 0)
                form.AddField(TAG_CURRENCY_ID, _currencyId);
            form.AddField(TAG_FOR_PARTS, _forParts ? 1 : 0);
            return form;
        }
    }
}
