using System;
using System.Linq;
using DataEntity;
using Zenject;

namespace Questland
{
    /// <summary>
    /// Tracks when event rankings were last refreshed so reloads are throttled by a
    /// server-configured interval.
    /// </summary>
    public class MiniEventRankings
    {
        private const string MINI_EVENT_RANKING = "mini_event_ranking";
        private double _lastRefreshTimestamp = 0;

        [Inject]
        public MiniEventRankings()
        {
        }

        public bool IsNeededToBeRefreshed => SecondsLeftToReload() <= 0;

        public Action OnRankingRefreshed { get; set; }

        public MiniEventRankingList GetMiniEventRanking(int miniEventId, int leagueIndex)
        {
            // Ranking entities are keyed as "eventId-league", e.g. event 7 in league 2 reads
            // "7-2".
            string index = miniEventId + "-" + leagueIndex;
            InterEntity entity = new InterEntity(false, "data", MINI_EVENT_RANKING, index);
            return entity.IsValid ? new MiniEventRankingList(entity) : null;
        }

        /// <summary>
        /// The ranking of a quests group's event. It is kept with the other event rankings and
        /// told apart by the type key the ranking request sends ("QE") and the group id as event id;
        /// null until a ranking has arrived.
        /// </summary>
        public MiniEventRankingList GetQuestEventRanking(int questsGroupId)
        {
            InterEntity rankings = new InterEntity(false, "data", MINI_EVENT_RANKING);
            return rankings.GetChildren(entity => new MiniEventRankingList(entity))
                .FirstOrDefault(list => list.Type == "QE" && list.EventId == questsGroupId);
        }

        public int SecondsLeftToReload()
        {
            // Clamped at zero; with a last refresh at 1000, an interval of 60 and now 1030, this
            // returns 30.
            return (int)Math.Max(0, _lastRefreshTimestamp + GameMaster.Flags.SecondsBetweenQuestEventRankingsReload -
                Timer.Timestamp());
        }

        public void Refresh()
        {
            // Listeners run before the timestamp is stored, so a listener reading
            // SecondsLeftToReload still sees the old value.
            OnRankingRefreshed?.Invoke();
            MarkAsRefreshed();
        }

        public void MarkAsRefreshed()
        {
            _lastRefreshTimestamp = Timer.Timestamp();
        }
    }
}
