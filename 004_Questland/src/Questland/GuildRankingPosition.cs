/*
 * Read-only view of one ranking entry: position, guild id and score are read from values 0, 1 and
 * 2 of the wrapped entity.
 */
using DataEntity;
using Zenject;

namespace Questland
{
    public class GuildRankingPosition : InfoEntityData
    {
        public GuildRankingPosition(InterEntity entity) : base(entity)
        {
        }

        public int Position { get { return InterEntity.Value<int>(Entity, false, 0); } }
        public int GuildId { get { return InterEntity.Value<int>(Entity, false, 1); } }
        public long Score { get { return InterEntity.Value<long>(Entity, false, 2); } }
    }
}
