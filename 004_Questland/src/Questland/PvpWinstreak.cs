/*
 * Wraps winstreak data: the current winstreak count, a tier derived through
 * PvpRewards.CurrentWinstreakRewardNumber, and RankingPosition objects for the winstreak
 * opponents, rebuilt on every call.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class PvpWinstreak : DataObject<PvpWinstreakData>
    {
        public int Winstreak => Data.Winstreak;

        /// <summary>
        /// Recomputed on each read, which rebuilds and re-sorts the whole tier list.
        /// </summary>
        public int CurrentTier => GameMaster.World.PvpRewards.CurrentWinstreakRewardNumber();

        public List<RankingPosition> GetWinstreakEnemies()
        {
            List<RankingPosition> positions = new List<RankingPosition>();

            foreach (var rankingPositionData in Data.WinstreakEnemies.Each())
            {
                positions.Add(Create<RankingPosition>(rankingPositionData));
            }

            return positions;
        }
    }
}
