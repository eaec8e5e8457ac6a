/*
 * Sends a POST that collects one milestone within a quest group, passing both integer ids as form
 * fields and marking the request to await the server's reply.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class CollectQuestsGroupMilestoneRequest : HTTPRequest
    {
        private const string TAG_QUESTS_GROUP_ID = "quest_group_id";
        private const string TAG_MILESTONE_ID = "milestone_id";

        private readonly int _questGroupId;
        private readonly int _milestoneId;

        public CollectQuestsGroupMilestoneRequest(int questGroupId, int milestoneId) : base(true)
        {
            WaitForServerResponse = true;
            _questGroupId = questGroupId;
            _milestoneId = milestoneId;
        }

        public override string URL()
        {
            return "questgroups/milestonecollect/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();
            // Both ids are forwarded as given with no range check, so zero or negative values
            // reach the server unchanged.
            form.AddField(TAG_QUESTS_GROUP_ID, _questGroupId, true);
            form.AddField(TAG_MILESTONE_ID, _milestoneId, true);
            return form;
        }
    }
}
