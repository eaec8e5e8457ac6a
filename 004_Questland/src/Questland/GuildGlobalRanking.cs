/*
 * Reads guild rankings from the server data tree under "data/rankings_list_global_guild". The
 * "ladder" child holds the global list, and "my_guild" holds the player's own guild position. Each
 * entry is a positional array that the wrapper classes read by index. GetGlobalGuildRanking copies
 * the ladder into plain position objects. MyGuildPosition reads its values from the entity again
 * on each property access.
 */
using System.Linq;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Zenject;

namespace Questland
{
    public class GuildGlobalRanking
    {
        private const string RANKINGS_LIST = "rankings_list_global_guild";

        /// <summary>
        /// The empty constructor is marked for Zenject injection, so the container can build this
        /// class.
        /// </summary>
        [Inject]
        public GuildGlobalRanking()
        {
        }

        public MyGuildPosition GetMyGuildPosition()
        {
            var entity = new DataEntity.InterEntity(false, "data", RANKINGS_LIST, "my_guild");
            return new MyGuildPosition(entity);
        }

        public void ClearMyGuildPosition()
        {
            var entity = new DataEntity.InterEntity(false, "data", RANKINGS_LIST, "my_guild");
            // Drops the cached "my_guild" node, so a later GetMyGuildPosition reads whatever the
            // server sends next.
            entity.Remove();
        }

        public GuildGlobalRankingPosition[] GetGlobalGuildRanking()
        {
            var entity = new DataEntity.InterEntity(false, "data", RANKINGS_LIST);
            var guildGlobalRanking = new GuildGlobalRankingList(entity);

            var ladder = guildGlobalRanking.Ladder;
            // ToArray reads every Points and GuildID value immediately, so the returned array no
            // longer depends on the entity.
            var ranking = ladder.Select(x => new GuildGlobalRankingPosition {GuildID = x.GuildID, Points = x.Points})
                .ToArray();
            return ranking;
        }
    }

    public class GuildGlobalRankingList : InfoEntityData
    {
        public GuildGlobalRankingList(DataEntity.InterEntity entity) : base(entity)
        {
        }

        public string Type
        {
            get { return DataEntity.InterEntity.Value<string>(Entity, false, "type"); }
        }

        public System.Collections.Generic.List<GuildGlobalRankingLadderEntry> Ladder
        {
            get
            {
                // Wraps each child of "ladder" as an entry, in the order the entity gives them.
                return DataEntity.InterEntity.GetChildren(Entity, entity => new GuildGlobalRankingLadderEntry(entity),
                    "ladder");
            }
        }
    }

    public class GuildGlobalRankingLadderEntry : InfoEntityData
    {
        public GuildGlobalRankingLadderEntry(DataEntity.InterEntity entity) : base(entity)
        {
        }

        /// <summary>
        /// A ladder entry is an array of the form [guildId, points].
        /// </summary>
        public int GuildID
        {
            get { return DataEntity.InterEntity.Value<int>(Entity, false, 0); }
        }

        public int Points
        {
            get { return DataEntity.InterEntity.Value<int>(Entity, false, 1); }
        }
    }

    public class MyGuildPosition : InfoEntityData
    {
        public MyGuildPosition(DataEntity.InterEntity entity) : base(entity)
        {
        }

        /// <summary>
        /// The "my_guild" node is an array of the form [place, guildId, score]. For example, [3,
        /// 120, 4500] gives Place 3, GuildID 120 and Score 4500.
        /// </summary>
        public int Place
        {
            get { return DataEntity.InterEntity.Value<int>(Entity, false, 0); }
        }

        public int GuildID
        {
            get { return DataEntity.InterEntity.Value<int>(Entity, false, 1); }
        }

        public int Score
        {
            get { return DataEntity.InterEntity.Value<int>(Entity, false, 2); }
        }
    }

    public class GuildGlobalRankingPosition
    {
        public int GuildID;
        public int Points;
    }
}
