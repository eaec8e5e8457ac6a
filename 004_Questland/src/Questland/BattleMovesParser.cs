/*
 * Turns a move string into an array of BattleInfo.Move and passes it to battleInfo.SetMoves. Turns
 * are separated by '.', and each turn holds an attack type and a warrior position separated by
 * '-'. ParseData and NotifyFinished are empty, so only Parse does any work.
 */
using System.Collections.Generic;

using Tornelia.Questland.Battle;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class BattleMovesParser : Parser<NullRevertible, NullData>
    {
        private const char TAG_PLAYER_MOVE_TURN_SEPARATOR = '.';
        private const char TAG_PLAYER_MOVE_ATTACK_SEPARATOR = '-';

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {

        }

        public override void NotifyFinished()
        {
        }

        public void Parse(BattleInfo battleInfo, string moves)
        {
            if (string.IsNullOrEmpty(moves))
                return;

            // Drops one trailing '.', so "1-2.3-0." splits into ["1-2","3-0"] instead of ending
            // with an empty turn that would abort the parse.
            if (moves[moves.Length - 1] == TAG_PLAYER_MOVE_TURN_SEPARATOR)
                moves = moves.Remove(moves.Length - 1);

            string[] separatedMoves = moves.Split(TAG_PLAYER_MOVE_TURN_SEPARATOR);

            if (separatedMoves.Length == 0)
                return;

            BattleInfo.Move[] sequence = new BattleInfo.Move[separatedMoves.Length];

            for (int i = 0; i < separatedMoves.Length; ++i)
            {
                string[] move = separatedMoves[i].Split(TAG_PLAYER_MOVE_ATTACK_SEPARATOR);

                // A turn that is malformed or fails to convert stops the parse with no moves set.
                // Parts after the second are ignored.
                if (move.Length < 2)
                    return;

                int attackType = 0;
                int attackOrder = 0;

                // first part: attack type
                if (!Converter.TryConvert(move[0], ref attackType))
                    return;

                // second part: warrior position
                if (!Converter.TryConvert(move[1], ref attackOrder))
                    return;

                // The warrior here only carries its position, taken from the second part.
                sequence[i] = new BattleInfo.Move()
                {
                    AttackType = attackType,
                    Warrior = new Warrior(new Warrior.Stats() { Position = attackOrder })
                };
            }

            battleInfo.SetMoves(sequence);
        }
    }
}
