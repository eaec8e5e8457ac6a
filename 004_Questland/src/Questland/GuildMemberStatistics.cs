/*
 * Provides per-member guild statistics under the "guild_stats" data node and caches them for a
 * configured number of seconds. GetStatistics checks freshness first. When the data is stale it
 * downloads, waits two frames and calls itself again, and that second call fills the cache from
 * the entity. Callers always get the result through the callback, as a new list built from the
 * cache.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Utils;
using Zenject;

namespace Questland
{
    public class GuildMemberStatistics
    {
        private readonly InterEntity _entity;
        const string PATH_TO_THE_ROOT = "guild_stats";
        /// <summary>
        /// Emptied on every download, so the next GetStatistics call rebuilds it from the refreshed
        /// entity.
        /// </summary>
        private readonly List<GuildMemberStats> _cachedStats = new List<GuildMemberStats>();
        /// <summary>
        /// Starts at 0, so the first GetStatistics call always sees stale data and downloads.
        /// </summary>
        private double _lastRefreshTimestamp;

        [Inject]
        public GuildMemberStatistics(IDataRoot root)
        {
            _entity = new InterEntity(false, "data", PATH_TO_THE_ROOT);
        }

        private int SecondsBetweenRefreshes => GameMaster.Flags.SecondsBetweenGuildMemberStatisticsRefresh;
        /// <summary>
        /// Fresh while now is before the last refresh plus the interval. Example: refreshed at 1000
        /// with a 300-second interval, the data is fresh until 1300.
        /// </summary>
        private bool AreFresh => _lastRefreshTimestamp + SecondsBetweenRefreshes - Timer.Timestamp() > 0;

        public void GetStatistics(Action<List<GuildMemberStats>> onFinish)
        {
            // Without a callback there is nowhere to deliver the result, so the method returns
            // before any download.
            if (onFinish == null)
            {
                GLog.Warning("On Finish action is null");
                return;
            }

            if (!AreFresh)
            {
                // Re-entering after the download rechecks freshness, which now passes because the
                // response handler stamps the refresh time.
                Download(() => GetStatistics(onFinish));
                return;
            }
            if(_cachedStats.Count <= 0)
                FillCachedStats();
            // Passing a new list keeps the callback from changing the cached list itself.
            onFinish.Invoke(new List<GuildMemberStats>(_cachedStats));
        }

        private void FillCachedStats()
        {
            _cachedStats.Clear();
            // Each child key is converted to an int hero id and paired with its child entity.
            var stats = _entity.GetMyChildrenWithKeys<GuildMemberStats>((entity, o) =>
            {
                var heroId = o.ConvertToObject<int>();
                return new GuildMemberStats(entity, heroId);
            });
            if (stats == null)
            {
                GLog.Warning("Returned list of guild member stats is null");
                return;
            }
            _cachedStats.AddRange(stats);
        }

        private void Download(Action action)
        {
            _cachedStats.Clear();
            // Input stays blocked under the Loading group until the response handler ends the
            // block.
            InputBlocker.StartBlocking(BlockGroup.Loading);
            var request = new GuildGetGuildStatsRequest();
            GameMaster.Network.SendRequest(request, httpRequest =>
            {
                // The timestamp is set when the response arrives, not when the request was sent.
                _lastRefreshTimestamp = Timer.Timestamp();
                InputBlocker.EndBlocking(BlockGroup.Loading);
                if(action != null)
                {
                    // The follow-up action runs two frames after the response rather than inside
                    // the network callback.
                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, action.Invoke, this));
                }
                    
            });
        }
    }
}
