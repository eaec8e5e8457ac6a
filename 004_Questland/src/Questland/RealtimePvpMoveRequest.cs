/*
 * Submits one realtime PvP move, carried as a string field named move.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class RealtimePvpMoveRequest : HTTPRequest
    {
        private readonly string _move;

        public RealtimePvpMoveRequest(string move)
        {
            _move = move;
        }

        public override string URL()
        {
            return "realtimepvp/move/";
        }

        public override StoneWWWForm POSTParams()
        {
            StoneWWWForm formData = new StoneWWWForm();

            // A null or empty move leaves the form empty instead of sending a blank move field.
            if (!string.IsNullOrEmpty(_move))
                formData.AddField("move", _move, false);

            return formData;
        }
    }
}
