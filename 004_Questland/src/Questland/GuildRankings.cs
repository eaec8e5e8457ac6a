/*
 * Tracks guild rankings stored under the guild_rankings data entry and limits how often each
 * ranking type is reloaded. The constructor registers a policy so that any update to that entry
 * raises OnGuildRankingsRefreshed one frame later. GetRankingByType wraps every child of the entry
 * as a UniversalGuildRanking tagged with its key. Refresh clears the cached ranking of a type and
 * requests new data. When the response arrives, it records the time and, two frames later, raises
 * the event and then the optional callback.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Utils;
using Zenject;

namespace Questland
{
    public class GuildRankings
    {
        public static Action OnGuildRankingsRefreshed;

        private const string TIER_RANKINGS = "guild_rankings";

        private InterEntity _entity;
        /// <summary>
        /// The time of the last response for each ranking type; a type that has never been
        /// refreshed reads as 0.
        /// </summary>
        private readonly Dictionary<string, double> _lastRefreshTimestamp = new Dictionary<string, double>();

        [Inject]
        public GuildRankings(IDataRoot root)
        {
            _entity = new InterEntity(false, "data", TIER_RANKINGS);
            root.Policies.Add(DataRoot.CreatePolicyPath(TIER_RANKINGS), new Policy(
                new Policy.ExecuteOnUpdate(() =>
                {
                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                    {
                        if (OnGuildRankingsRefreshed != null)
                            OnGuildRankingsRefreshed();
                    }, this));
                })));
        }

        public bool IsValid { get { return _entity.IsValid; } }

        public UniversalGuildRanking GetRankingByType(string rankingType, bool log = false)
        {
            // Each call wraps all children again and scans for the first matching type; a type
            // with no match returns null.
            var universalGuildRankings = _entity.GetMyChildrenWithKeys((entity, o) =>
            {
                return new UniversalGuildRanking(entity, Converter.ConvertToObject<string>(o));
            });

            for (int i = 0, total = universalGuildRankings.Count; i < total; i++)
            {
                if (universalGuildRankings[i].RankingType() == rankingType)
                    return universalGuildRankings[i];
            }

            if (log)
                GLog.Warning("Can't get universal guild ranking by type", "Selected ranking type: " + rankingType);

            return null;
        }

        public int TimeLeftToNextRefresh(string type)
        {
            double timestamp;
            _lastRefreshTimestamp.TryGetValue(type, out timestamp);
            // Example: last refresh at 1000, an interval of 60 and now 1030 gives 30. The result
            // is clamped at 0, so an unrefreshed type (timestamp 0) normally yields 0.
            return (int)Math.Max(0.0, timestamp + GameMaster.Flags.SecondsBetweenTierRankingsReload - Timer.Timestamp());
        }

        public bool IsNeedToBeRefreshed(string type)
        {
            var guildTierRanking = GetRankingByType(type);
            // A refresh is needed when the ranking data is missing or when the interval has
            // elapsed.
            return guildTierRanking == null || !(TimeLeftToNextRefresh(type) > 0);
        }
    
        public void Refresh(string type, Action onRefreshed = null)
        {
            var guildTierRanking = GetRankingByType(type);
            if (guildTierRanking != null)
                guildTierRanking.Clear();
            
            var request = new RankingsGetGuildRankingRequest(type);

            GameMaster.Network.SendRequest(request, responce =>
            {
                // The timestamp is written before the delayed notifications, so listeners already
                // see the new refresh time.
                _lastRefreshTimestamp[type] = Timer.Timestamp();
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
                {
                    if (OnGuildRankingsRefreshed != null)
                        OnGuildRankingsRefreshed();

                    if (onRefreshed != null)
                        onRefreshed();
                }, this));
            });
        }
    }
}
