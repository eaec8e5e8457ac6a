using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Smelts the given items at once; the reply carries what they were smelted into.
    /// </summary>
    public class CraftingItemsSmeltRequest : HTTPRequest
    {
        private const string TAG_ITEMS = "items";

        private readonly List<long> _itemIds;

        public CraftingItemsSmeltRequest(List<long> itemIds) : base(true)
        {
            WaitForServerResponse = true;
            _itemIds = itemIds ?? new List<long>();
        }

        public override string URL()
        {
            return "crafting/smelt/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();
            form.AddField(TAG_ITEMS, string.Join(",", _itemIds));
            return form;
        }
    }
}
