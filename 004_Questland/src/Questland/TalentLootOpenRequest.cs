/*
 * Posts to the talent-loot open endpoint with no form fields of its own, keeping the base
 * constructor defaults.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class TalentLootOpenRequest : HTTPRequest
    {
        public TalentLootOpenRequest()
        {
        }

        public override string URL()
        {
            return "talentloot/lootopen/";
        }
    }
}
