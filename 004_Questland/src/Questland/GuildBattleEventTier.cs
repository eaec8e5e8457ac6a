/*
 * Holds one reward tier of a guild league: the span of ranking places it covers, from PlaceMin to
 * PlaceMax, and two rewards. The guild leader gets one item id and amount, and the members get
 * another. Each value is an int read from a named tag of the entry on each access.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;


// ReSharper disable All

namespace Questland
{
    public class GuildBattleEventTier : InfoEntityData
    {
        public GuildBattleEventTier(DataEntity.InterEntity entity) : base(entity)
        {
        }


        public int PlaceMin
        {
            get { return Entity.Value<int>(false, "place_min"); }
        }

        public int PlaceMax
        {
            get { return Entity.Value<int>(false, "place_max"); }
        }

        public int RewardIdLeader
        {
            get
            {
                return Entity.Value<int>(false, "lead_rew_id");
            }
        }

        public int RewardCountLeader
        {
            get
            {
                return Entity.Value<int>(false, "lead_rew_amount");
            }
        }

        public int RewardIdMembers
        {
            get
            {
                return Entity.Value<int>(false, "memb_rew_id");
            }
        }

        public int RewardCountMembers
        {
            get
            {
                return Entity.Value<int>(false, "memb_rew_amount");
            }
        }
    }
}
