using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Raises the level of an item, paying the upgrade currency; a mode above 0 asks for several levels at once.
    /// </summary>
    public class CraftingItemUpgradeRequest : HTTPRequest
    {
        private const string TAG_ITEM_ID = "itemID";
        private const string TAG_MODE = "mode";

        private readonly long _itemId;
        private readonly int _upgradeMode;

        public CraftingItemUpgradeRequest(long itemId, int upgradeMode) : base(true)
        {
            WaitForServerResponse = true;
            _itemId = itemId;
            _upgradeMode = upgradeMode;
        }

        public override string URL()
        {
            return "crafting/upgrade/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_ITEM_ID, _itemId);
            form.AddField(TAG_MODE, _upgradeMode);
            return form;
        }
    }
}
