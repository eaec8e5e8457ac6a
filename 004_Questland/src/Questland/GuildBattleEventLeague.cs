/*
 * One guild battle-event league under the id it was created with; Tiers builds a new list from the
 * entry's children on each read.
 */
using System.Collections.Generic;

namespace Questland
{
    public class GuildBattleEventLeague : InfoEntityData
    {
        public GuildBattleEventLeague(DataEntity.InterEntity entity, int id) : base(entity)
        {
            Id = id;
        }

        

        public int Id { get; private set; }

        public List<GuildBattleEventTier> Tiers
        {
            get { return Entity.GetChildren(entity => new GuildBattleEventTier(entity)); }
        }
    }
}
