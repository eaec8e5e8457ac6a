/*
 * Builds a POST to crafting/enhanceglyph/ with the target item id and one comma list of longs, and
 * waits for the server response.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Enhances an orb by consuming other orbs, sent as pairs of [id, count].
    /// </summary>
    public class CraftingEnhanceGlyphRequest : HTTPRequest
    {
        private const string TAG_ITEM_ID = "itemID";
        private const string TAG_COMPONENTS = "items";

        private readonly long _itemId;
        private readonly List<long> _components;

        public CraftingEnhanceGlyphRequest(long itemId, List<long> components) : base(true)
        {
            WaitForServerResponse = true;
            _itemId = itemId;
            // A null list becomes an empty one, which sends an empty items value.
            _components = components ?? new List<long>();
        }

        public override string URL()
        {
            return "crafting/enhanceglyph/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _itemId);
            // The list goes out flat and in its own order, so [101, 3, 205, 1] becomes
            // "101,3,205,1"; how the values are grouped is left to whoever builds the list.
            form.AddField(TAG_COMPONENTS, string.Join(",", _components));
            return form;
        }
    }
}
