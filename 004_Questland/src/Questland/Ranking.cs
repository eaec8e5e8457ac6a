/*
 * Wraps ranking list data as an IRankingList. Ladder rebuilds RankingPosition objects from the
 * data on every read and skips null entries. The hero's row is found by matching PlayerId against
 * GameMaster.Hero.ID. SecondsFromLastUpdate measures the age of the list against its update
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Network;

namespace Questland
{
    public class Ranking : DataObject<RankingData>, IRankingList
    {
        public RankingType Type => Data.Type;

        public double UpdateTimeStamp => Data.UpdateTimeStamp;

        public List<RankingPosition> GetRankingPositions()
        {
            List<RankingPosition> rankingPositions = new List<RankingPosition>();

            for (int i = 0, c=Data.RankingPositions.Count; i < c; i++)
            {
                // Null entries are skipped, so ladder indexes can differ from data indexes.
                if (Data.RankingPositions[i] == null)
                {
                    continue;
                }
                
                rankingPositions.Add(Create<RankingPosition>(Data.RankingPositions[i]));
            }

            return rankingPositions;
        }

        /// <summary>
        /// Builds a new array of new objects on every access.
        /// </summary>
        public IPlayerRankingPosition[] Ladder => GetRankingPositions().ToArray();

        /// <summary>The hero's row of the ladder; null when the hero is not on it.</summary>
        public IPlayerRankingPosition GetMyPosition()
        {
            // Read once so the index and the lookup use the same array.
            var ladder = Ladder;
            int index = GetMyLadderIndex(ladder);
            return index < 0 ? null : ladder[index];
        }

        public IPlayerRankingPosition GetEntryAtPosition(int position)
        {
            // Matches the server position, not the array index; null if no entry has it.
            return Ladder.FirstOrDefault(x => x.Position == position);
        }

        public int GetMyLadderIndex()
        {
            return GetMyLadderIndex(Ladder);
        }

        private static int GetMyLadderIndex(IPlayerRankingPosition[] ladder)
        {
            Hero hero = GameMaster.Hero;
            // -1 when there is no hero or the hero is not on the ladder.
            return hero == null ? -1 : Array.FindIndex(ladder, x => x.PlayerId == hero.ID);
        }

        public int SecondsFromLastUpdate()
        {
            // Truncated to whole seconds.
            return (int)(Timer.Timestamp() - UpdateTimeStamp);
        }
    }
}
