/*
 * Requests upgrading one talent item by a number of levels, posting the item id and the level
 * count as decimal text.
 */
using Tornelia.Stone.Network;

public class TalentUpgradeRequest : HTTPRequest
{
    private const string TAG_ITEM_ID = "item_id";
    private const string TAG_LEVELS_TO_UPGRADE = "nlevels";

    private readonly long _itemId;
    private readonly int _levelsToUpgrade;

    public TalentUpgradeRequest(long itemId, int increaseLevelBy) : base(true)
    {
        _itemId = itemId;
        // Negative counts are clamped to zero, so -3 sends nlevels "0", while 2 sends "2".
        _levelsToUpgrade = increaseLevelBy < 0 ? 0 : increaseLevelBy;
    }

    public override string URL()
    {
        return "item/upgradetalent/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm formData = new StoneWWWForm();

        formData.AddField(TAG_ITEM_ID, _itemId.ToString(), true);
        formData.AddField(TAG_LEVELS_TO_UPGRADE, _levelsToUpgrade.ToString(), true);

        return formData;
    }
}
