/*
 * Builds a POST to the crafting talent-extract endpoint that carries one talent id, and marks the
 * request as one whose server response must be awaited.
 */
using Tornelia.Stone.Network;

public class CraftingTalentExtractRequest : HTTPRequest
{
    private const string TAG_TALENT_ID = "talent_item_id";

    private string _talentId;

    public CraftingTalentExtractRequest(string talentId) : base(true)
    {
        _talentId = talentId;
        WaitForServerResponse = true;
    }

    public override string URL()
    {
        return "/crafting/talentextract/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm formData = new StoneWWWForm();

        // A null or empty id leaves the form with no fields at all.
        if (!string.IsNullOrEmpty(_talentId))
            formData.AddField(TAG_TALENT_ID, _talentId, true);

        return formData;
    }
}
