/*
 * Reads leaderboards for event sub-events into EventNew.Ranking. The base parser uses
 * GetMultipleContainer and GetTargetObject to find the right EventRanking, and GetTargetObject
 * picks it by the payload's kind string. ParseData then stores that kind and rebuilds the list of
 * ranked heroes from the ranking array. No event is raised when parsing finishes.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class EventRankingsParser : Parser<EventRanking, EventRankingData>
    {
        #region Tags

        private const string TAG_HERO_ID = "hero_id";
        private const string TAG_HERO_LEVEL = "level";
        private const string TAG_SCORE = "score";
        private const string TAG_HERO_NAME = "name";

        private const string TAG_KIND = "kind";
        private const string TAG_RANKING = "ranking";
        private const string TAG_GUILD_SHORTCUT = "guild_sname";
        #endregion

        protected override MultiDataContainer<EventRanking, EventRankingData> GetMultipleContainer()
        {
            return GameMaster.World.EventNew.Ranking;
        }

        /// <summary>
        /// Reads kind before any data is stored so the matching ranking object can be found. If
        /// kind is missing, an empty string is passed to GetSubeventType.
        /// </summary>
        protected override EventRanking GetTargetObject(Dictionary<string, object> data)
        {
            var kindData = string.Empty;
            TryParseType(TAG_KIND, data, ref kindData);
            SubeventType kind = ServerDictionary.GetSubeventType(kindData);
            return GameMaster.World.EventNew.Ranking.GetRanking(kind);
        }

        public override void NotifyFinished()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, EventRankingData storage)
        {
            // Positions are rebuilt every time, so a payload without a ranking list leaves this
            // ranking empty, with only Type set.
            storage.RankingPositions.Clear();

            var kindData = string.Empty;
            TryParseType(TAG_KIND, data, ref kindData);
            SubeventType kind = ServerDictionary.GetSubeventType(kindData);
            storage.Type = kind;

            var list = ConvertToList(TAG_RANKING, data);
            if (list == null)
            {
                return;
            }

            for (int i = 0, iMax = list.Count; i < iMax; i++)
            {
                // Entries that are not dictionaries are skipped. Positions keep the server's list
                // order, and no sorting is done by score.
                var heroData = list[i] as Dictionary<string, object>;

                if (heroData == null)
                {
                    continue;
                }

                var position = new EventRankingData.RankingPositionData();
                // The position is added before its fields are read, so entries that lack keys
                // still appear with default values.
                storage.RankingPositions.Add(position);
                position.SubeventType = storage.Type;

                TryParseType(TAG_HERO_ID, heroData, ref position.HeroId);
                TryParseType(TAG_HERO_LEVEL, heroData, ref position.HeroLevel);
                TryParseType(TAG_HERO_NAME, heroData, ref position.HeroName);
                TryParseType(TAG_GUILD_SHORTCUT, heroData, ref position.GuildShortcut);
                TryParseType(TAG_SCORE, heroData, ref position.Score);
            }
        }

        public override void ParseCustom(object data)
        {

        }
    }
}
