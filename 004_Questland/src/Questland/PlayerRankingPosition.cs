/*
 * Two forms of a leaderboard entry that expose position, player id and score. One form reads these
 * values on each access from positions 0, 1 and 2 of a backing data entity; the other holds fixed
 * values set once in its constructor.
 */
using UnityEngine;

namespace Questland
{
    public class PlayerRankingPosition : InfoEntityData, IPlayerRankingPosition
    {
        public PlayerRankingPosition(DataEntity.InterEntity entity) : base(entity) { }

        // index 0
        public int Position
        {
            get { return Entity.Value<int>(false, 0); }
        }

        // index 1
        public int PlayerId
        {
            get { return Entity.Value<int>(false, 1); }
        }

        // index 2
        public long Score
        {
            get { return Entity.Value<long>(false, 2); }
        }
    }
 
    /// <summary>
    /// Holds values passed in directly, for building an entry without a backing data entity.
    /// </summary>
    public class PlayerRankingPositionSimple : IPlayerRankingPosition
    {
        public PlayerRankingPositionSimple(int position, int playerId, long score)
        {
            Position = position;
            PlayerId = playerId;
            Score = score;
        }

        public int Position { get; private set; }
        public int PlayerId { get; private set; }
        public long Score { get; private set; }
    }
}
