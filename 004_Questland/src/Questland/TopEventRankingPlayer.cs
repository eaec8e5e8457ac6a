/*
 * Wraps the top ranked player of one subevent, together with a container of such entries that is
 * looked up by subevent type. SubEvent reads the hero id, name and guild shortcut from here
 * through GameMaster.World.EventNew.TopPlayers.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class TopEventRankingPlayer : DataObject<TopEventRankingPlayerData>
    {
        public uint HeroId
        {
            // HeroId is taken from the data's Id field.
            get { return Data.Id; }
        }

        public string Name
        {
            get { return Data.Name; }
        }

        public string GuildShortcut
        {
            get { return Data.GuildShortcut; }
        }

        public SubeventType SubeventType
        {
            get { return Data.SubEventType; }
        }
    }

    public class TopEventRankingPlayers : MultiDataContainer<TopEventRankingPlayer, TopEventRankingPlayerData>
    {
        protected override bool AreSame(TopEventRankingPlayerData a, TopEventRankingPlayerData b)
        {
            // Entries match when their subevent types are equal.
            return a.SubEventType == b.SubEventType;
        }

        protected override TopEventRankingPlayer Create(TopEventRankingPlayerData data)
        {
            return DataObject<TopEventRankingPlayerData>.Create<TopEventRankingPlayer>(data);
        }

        public TopEventRankingPlayer GetTopPlayerBySubEventType(SubeventType type)
        {
            for (int i = 0, count = Objects.Count; i < count; ++i)
            {
                if (Objects[i].SubeventType == type)
                {
                    return Objects[i];
                }
            }
            // Returns null when no top player is stored for the type; callers fall back to default
            // values.
            return null;
        }
    }
}
