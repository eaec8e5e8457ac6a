/*
 * Reports the end of a PvP fight by posting the recorded battle moves as one string together with
 * an integer library version.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class PvpFightEndRequest : HTTPRequest
    {
        private const string TAG_BATTLE_MOVES = "battle_moves";
        private const string TAG_LIB_VERSION = "libver";

        private readonly string _battleMoves;
        private readonly int _libVersion;

        /// <summary>
        /// Unlike the collect requests, this constructor leaves WaitForServerResponse at its base
        /// value.
        /// </summary>
        public PvpFightEndRequest(string battleMoves, int libVersion)
            : base(true)
        {
            _battleMoves = battleMoves;
            _libVersion = libVersion;
        }

        public override string URL()
        {
            return "pvp/fightend/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();
            // The moves string is handed to AddField without the null-or-empty check that the
            // realtime move request uses.
            form.AddField(TAG_BATTLE_MOVES, _battleMoves, true);
            form.AddField(TAG_LIB_VERSION, _libVersion, true);
            return form;
        }
    }
}
