/*
 * Builds a POST to crafting/reforgeaccept/ whose only field is the item id, and marks it to wait
 * for the server response.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Keeps the last reforge result of an item.
    /// </summary>
    public class CraftingItemReforgeAcceptRequest : HTTPRequest
    {
        private const string TAG_ITEM_ID = "itemID";

        private readonly long _itemId;

        public CraftingItemReforgeAcceptRequest(long itemId) : base(true)
        {
            WaitForServerResponse = true;
            _itemId = itemId;
        }

        public override string URL()
        {
            return "crafting/reforgeaccept/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            // The id is sent as given; the request carries no reforge values of its own.
            form.AddField(TAG_ITEM_ID, _itemId);
            return form;
        }
    }
}
