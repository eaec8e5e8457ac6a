/*
 * League definition read from an entity, with maximum members and demote count at values 0 and 1.
 * Leagues and MyIndex must be set by the caller.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
    public class GuildsLeagueDefinition : InfoEntityData
    {
        public GuildsLeagueDefinition(InterEntity entity) : base(entity)
        {
        }

        public int MaxMembers { get { return InterEntity.Value<int>(Entity, false, 0); } }
        public int MembersToDemoteCount { get { return InterEntity.Value<int>(Entity, false, 1); } }

        public int MembersToPromoteCount
        {
            get
            {
                // The promote count is the previous league's demote count; example: MyIndex 2
                // reads Leagues[1], and MyIndex 0 gives 0.
                var index = MyIndex - 1;
                return index >= 0 ? Leagues[index].MembersToDemoteCount : 0;
            }
        }

        public List<GuildsLeagueDefinition> Leagues { get; set; }

        public int MyIndex { get; set; }
    }
}
