/*
 * Request that resets auto battle; its endpoint switches between the new and old battle routes
 * based on the TestDots setting.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class AutoBattleResetRequest : HTTPRequest
    {
        public AutoBattleResetRequest() : base(true)
        {
        }

        public override string URL()
        {
            return GameplaySettings.TestDots.Get() ? "battlenew/autobattlereset/" : "battle/autobattlereset/";
        }
    }
}
