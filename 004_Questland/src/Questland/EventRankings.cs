/*
 * Wraps per-subevent ranking data and a container of those rankings. EventRanking turns its raw
 * position entries into RankingPosition wrappers numbered from their list index. EventRankings
 * looks rankings up by subevent type for SubEvent through GameMaster.World.EventNew.Ranking.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class EventRanking : DataObject<EventRankingData>
    {
        public SubeventType Type
        {
            get { return Data.Type; }
        }

        public List<RankingPosition> RankingPositions
        {
            get
            {
                // Rebuilt on every read. Null entries are skipped but still use up a position
                // number: data [A, null, B] gives A position 1 and B position 3.
                var res = new List<RankingPosition>();
                for (int i = 0, count = Data.RankingPositions.Count; i < count; ++i)
                {
                    if (Data.RankingPositions[i] == null)
                    {
                        continue;
                    }

                    RankingPosition pos = DataObject<EventRankingData.RankingPositionData>.Create<RankingPosition>(Data.RankingPositions[i]);
                    pos.Position = i+1;
                    res.Add(pos);
                }

                return res;
            }
        }

        public class RankingPosition : DataObject<EventRankingData.RankingPositionData>
        {
            /// <summary>
            /// 1-based rank, set by EventRanking.RankingPositions from the entry's list index.
            /// </summary>
            public int Position;

            public uint HeroId
            {
                get { return Data.HeroId; }
            }

            public int Score
            {
                get { return Data.Score; }
            }

            public string HeroName
            {
                get { return Data.HeroName; }
            }

            public string GuildShortcut
            {
                get { return Data.GuildShortcut; }
            }

            public int HeroLevel
            {
                get { return Data.HeroLevel; }
            }

            public SubeventType SubeventType
            {
                get { return Data.SubeventType; }
            }
        }
    }

    public class EventRankings : MultiDataContainer<EventRanking, EventRankingData>
    {
        /// <summary>
        /// Returns the first ranking of the type, or null if there is none.
        /// </summary>
        public EventRanking GetRanking(SubeventType type)
        {
            for (int i = 0, count = Objects.Count; i < count; ++i)
            {
                if (Objects[i].Type == type)
                {
                    return Objects[i];
                }
            }

            return null;
        }

        public List<EventRanking.RankingPosition> GetRankingPositions(SubeventType type)
        {
            for (int i = 0, count = Objects.Count; i < count; ++i)
            {
                if (Objects[i].Type == type)
                {
                    // Each call reads RankingPositions, which builds a new list. Returns null
                    // rather than an empty list when no ranking of the type exists.
                    return Objects[i].RankingPositions;
                }
            }

            return null;
        }

        /// <summary>
        /// Data entries count as the same ranking when their subevent types are equal.
        /// </summary>
        protected override bool AreSame(EventRankingData a, EventRankingData b)
        {
            return a.Type == b.Type;
        }

        protected override EventRanking Create(EventRankingData data)
        {
            return DataObject<EventRankingData>.Create<EventRanking>(data);
        }
    }
}
