/*
 * Wraps one ranking entity, with the player id at value 0 and the score at value 1; the caller
 * supplies the position.
 */
using DataEntity;

namespace Questland
{
    public class MiniEventRankingEntry : InfoEntityData, IPlayerRankingPosition
    {
        public MiniEventRankingEntry(InterEntity entity, int position) : base(entity)
        {
            Position = position;
        }

        public int Position { get; private set; }

        public int PlayerId => Entity.Value<int>(0);

        public long Score => Entity.Value<long>(1);
    }
}
