/*
 * Sends a POST that collects an earn-gems reward, identified by an unsigned id, and marks the
 * request to await the server's reply.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class CollectEarnGemsRequest : HTTPRequest
    {
        private const string TAG_EARN_GEMS_ID = "earn_gems_id";

        private readonly uint _questId;

        public CollectEarnGemsRequest(uint questId) : base(true)
        {
            _questId = questId;
            WaitForServerResponse = true;
        }

        public override string URL()
        {
            return "questgroups/collectearngems/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();
            // The id goes in as decimal text, so 42 becomes "42". The constructor parameter is
            // named questId, but its value fills the earn_gems_id field.
            form.AddField(TAG_EARN_GEMS_ID, _questId.ToString(), true);
            return form;
        }
    }
}
