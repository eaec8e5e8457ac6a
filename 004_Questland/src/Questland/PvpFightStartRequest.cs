/*
 * Starts a PvP fight by posting the opponent id and a talents group id as integer form fields.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class PvpFightStartRequest : HTTPRequest
    {
        private const string TAG_OPPONENT_ID = "opponent_id";

        private const string TAG_TALENTS_GROUP_ID = "talents_group_id";

        private readonly int _opponentId;
        private readonly int _talentsGroupId;

        /// <summary>
        /// WaitForServerResponse is left at its base value here, unlike in the collect requests.
        /// </summary>
        public PvpFightStartRequest(int opponentId, int talentsGroupId) : base(true)
        {
            _opponentId = opponentId;
            _talentsGroupId = talentsGroupId;
        }

        public override string URL()
        {
            return "pvp/fightstart/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();
            // Both ids are forwarded unchecked, so zero or negative values reach the server.
            form.AddField(TAG_OPPONENT_ID, _opponentId, true);
            form.AddField(TAG_TALENTS_GROUP_ID, _talentsGroupId, true);
            return form;
        }
    }
}
