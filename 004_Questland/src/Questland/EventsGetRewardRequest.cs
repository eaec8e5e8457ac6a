using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Claims the reward of a sub-event's milestone. The sub-event goes by its server tag and the
    /// milestone by its number, counted from 1.
    /// </summary>
    public class EventsGetRewardRequest : HTTPRequest {
        private const string TAG_KIND = "kind";
        private const string TAG_MILESTONE = "milestone";

        private readonly SubeventType _type;
        private readonly int _milestone;

        public EventsGetRewardRequest(SubeventType type, int milestone) : base(true) {
            _type = type;
            _milestone = milestone;
        }

        public override string URL() {
            return "events/getreward/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_KIND, ServerDictionary.GetSubeventByType(_type));
            form.AddField(TAG_MILESTONE, _milestone);
            return form;
        }
    }
}
