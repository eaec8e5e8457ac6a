/*
 * Ranking source for the challenge boss, backed by the data/ch_boss entity. The boss ID and the
 * player's inflicted damage, which serves as the ranking score, are read from its keys. Reward
 * tiers come from its rewards child, sorted by lowest place and cached until a policy on the
 * ch_boss path sees that data created or updated. GetMyRewardsTier combines the world's challenge
 * boss ranking with these tiers to find the tier that holds the player's position.
 */
using System.Linq;
using DataEntity;
using JetBrains.Annotations;

namespace Questland {
    public class ChallengeBoss : IRankingSource {
        private const string CHALLENGE_BOSS = "ch_boss";
        
        private readonly InterEntity _challengeBossesEntity;
        private MiniEventRewards[] _cachedRankingTiers;

        public ChallengeBoss() {
            IDataRoot data = Di.Resolve<IDataRoot>();

            _challengeBossesEntity = new InterEntity(isObservable: false, pathElements: new object[]{"data", CHALLENGE_BOSS});

            data.Policies.Add(
                DataRoot.CreatePolicyPath(CHALLENGE_BOSS),
                    new Policy(new Policy.ExecuteOnCreate(ResetCache), new Policy.ExecuteOnUpdate(ResetCache))
            );
        }

        public int ID => _challengeBossesEntity.Value<int>(false, "id");
        public long InflictedDamage => _challengeBossesEntity.Value<long>(false, "inf_dmg");
        public long PointsRequiredForRanking => 1L;
                
        private void ResetCache() {
            _cachedRankingTiers = null;
        }

        public MiniEventRewards[] RankingRewardsTiers {
            get {
                if (_cachedRankingTiers != null) return _cachedRankingTiers;
                var rewardsEnt = new InterEntity(_challengeBossesEntity, isObservable: false, pathElements: "rewards");

                // Missing rewards are not cached, so every access checks again until they exist.
                if (!rewardsEnt.IsValid) return null;

                var list = rewardsEnt.GetMyChildrenWithKeys((entity, key) => new MiniEventRewards(entity))
                    .OrderBy(x => x.PlaceMin)
                    .ToArray();
                
                _cachedRankingTiers = list;
                return list;
            }
        }
        
        [CanBeNull] public IRankingList GetRanking() {
            return GameMaster.World.Rankings.GetRankingByType(RankingType.ChallengeBossRanking);
        }
        public void SendGetRankingRequest(System.Action callback, bool force = false) {
            // Requests the league ranking for this boss ID, and the response handler calls the
            // callback without passing it the result.
            GameMaster.Network.SendRequest(new GetLeagueRankingRequest(ID, GetLeagueRankingRequest.RankingType.ChallengeBoss), request => callback(), true);
        }

        [CanBeNull]
        public MiniEventRewards[] GetRewards() {
            return RankingRewardsTiers;
        }

        [CanBeNull]
        public MiniEventRewards GetMyRewardsTier()
        {
            IRankingList ranking = GetRanking();
            var myPosition = ranking?.GetMyPosition();
            if (myPosition == null) return null;

            // Place bounds are inclusive: with tiers 1–1 and 2–10, position 5 selects the second
            // tier. The result is null when no tier covers the position or when there are no
            // tiers.
            return GetRewards()
                ?.FirstOrDefault(x => x.PlaceMin <= myPosition.Position && myPosition.Position <= x.PlaceMax);
        }

        public long GetCurrentScore() {
            return InflictedDamage;
        }
    }
}
