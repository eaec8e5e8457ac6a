/*
 * Builds a POST to item/upgradeglyph/ with the orb's item id and the number of levels to add, and
 * waits for the server response.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Raises an orb by some levels.
    /// </summary>
    public class GlyphUpgradeRequest : HTTPRequest
    {
        private const string TAG_ITEM_ID = "itemID";
        private const string TAG_LEVELS = "nlevels";

        private readonly long _orbId;
        private readonly int _levels;

        public GlyphUpgradeRequest(long orbId, int levels) : base(true)
        {
            WaitForServerResponse = true;
            _orbId = orbId;
            // Levels are stored without a check; a value of 3 goes out as nlevels=3 in one
            // request, not as three separate requests.
            _levels = levels;
        }

        public override string URL()
        {
            return "item/upgradeglyph/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _orbId);
            form.AddField(TAG_LEVELS, _levels);
            return form;
        }
    }
}
