/*
 * Requests a talent-loot preview through its endpoint path and sends no request-specific fields.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class TalentLootPreviewRequest : HTTPRequest
    {
        public TalentLootPreviewRequest()
        {
        }

        public override string URL()
        {
            return "talentloot/lootpreview/";
        }
    }
}
