/*
 * Claims a mini event milestone at the same "events/collectmilestone/" endpoint as the battle
 * event request, adding a mini_event field next to tier.
 */
using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Collect mini event milestone.
    /// </summary>
    public class CollectMiniEventMilestoneRequest : HTTPRequest {
        private const string TAG_TIER = "tier";
        private const string TAG_MINI_EVENT = "mini_event";


        private readonly int _tier;
        private readonly int _miniEventID;


        public CollectMiniEventMilestoneRequest(int tier, int miniEventID) : base(true) {
            _tier = tier;
            _miniEventID = miniEventID;
        }

        public override string URL() {
            return "events/collectmilestone/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_TIER, _tier);
            // The mini_event ID is what sets this form apart from the battle event one, which
            // sends the tier alone.
            form.AddField(TAG_MINI_EVENT, _miniEventID);
            return form;
        }
    }
}
