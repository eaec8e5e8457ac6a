/*
 * Claims a battle event milestone by posting its tier to "events/collectmilestone/".
 */
using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Collect battle event milestone.
    /// </summary>
    public class CollectBattleEventMilestoneRequest : HTTPRequest {
        private const string TAG_TIER = "tier";

        private readonly int _tier;

        public CollectBattleEventMilestoneRequest(int tier) : base(true) {
            _tier = tier;
        }

        public override string URL() {
            return "events/collectmilestone/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            // The tier is added as an int using the default AddField form, with no range check.
            form.AddField(TAG_TIER, _tier);
            return form;
        }
    }
}
