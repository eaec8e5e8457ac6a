using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// One leaderboard snapshot with its server update time.
    /// </summary>
    public class Ranking : DataObject<RankingData>
    {
        public RankingType Type => Data.Type;

        public double UpdateTimeStamp => Data.UpdateTimeStamp;

        public List<RankingPosition> GetRankingPositions()
        {
            List<RankingPosition> rankingPositions = new List<RankingPosition>();

            for (int i = 0, c=Data.RankingPositions.Count; i < c; i++)
            {
                // Null server entries are skipped, so list indexes may not match the server's.
                if (Data.RankingPositions[i] == null)
                {
                    continue;
                }
                
                rankingPositions.Add(Create<RankingPosition>(Data.RankingPositions[i]));
            }

            return rankingPositions;
        }

        public int SecondsFromLastUpdate()
        {
            // Truncated to whole seconds; negative if the server time is ahead of the local clock.
            return (int)(Timer.Timestamp() - UpdateTimeStamp);
        }
    }
}
