/*
 * Feeds the boss challenge's timers and ranking into the shared location timer and rank widget by
 * overriding its hooks. Outside maintenance, the end timer counts down to maintenance start;
 * during maintenance, the start timer counts down to maintenance end. When a timer reaches zero,
 * the widget asks the server for fresh boss challenge info, and _requestSend blocks repeats until
 * the reply callback clears it. The ranking place comes from the challenge boss ranking data and
 * is 0 when the score is below the ranking threshold or no position is known.
 */
using System;
using DataEntity;

namespace Questland
{
    public class QLBossChallengeTimeAndRankBehaviour : QLLocationTimeAndRankBehaviour
    {
        /// <summary>
        /// True while a BossChallengeInfoRequest is in flight. It is cleared in the request's
        /// completion callback.
        /// </summary>
        private bool _requestSend;

        protected override bool IsEndTimerActive()
        {
            if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BossChallenge))
            {
                return false;
            }

            // An Id of 0 counts as no active challenge, so no end timer is shown.
            if (GameMaster.World.BossChallenge.Id == 0) { return false; }

            if (GameMaster.World.BossChallenge.IsMaintenance())
            {
                return false;
            }

            return true;
        }


        protected override int GetSecondsLeftToEnd()
        {
            return GameMaster.World.BossChallenge.GetSecondsToMaintenanceStart();
        }

        protected override bool IsStartTimerActive()
        {
            if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BossChallenge))
            {
                return false;
            }

            if (!GameMaster.World.BossChallenge.IsMaintenance())
            {
                return false;
            }

            return true;
        }

        protected override int GetSecondsLeftToStart()
        {
            return GameMaster.World.BossChallenge.GetSecondsToMaintenanceEnd();
        }
        protected override void SendRequest()
        {
            if (_requestSend)
            {
                return;
            }
            RequestForNewBoss();
        }
        private void RequestForNewBoss()
        {
            if (_requestSend)
            {
                return;
            }

            _requestSend = true;
            GameMaster.Network.SendRequest(new BossChallengeInfoRequest(), delegate
            {
                _requestSend = false;
            });
        }

        protected override double GetLastRankingRequestTimestamp()
        {
            // Returns 0 when no ranking of this type exists yet, and the base class reads 0 as
            // never requested.
            if (GameMaster.World.Rankings.GetRankingByType(RankingType.ChallengeBossRanking) != null)
            {
                return GameMaster.World.Rankings.GetRankingByType(RankingType.ChallengeBossRanking).UpdateTimeStamp;
            }
            return 0;
        }

        protected override int GetCachedPlaceInRanking()
        {
            var bossChallenge = GameMaster.World.ChallengeBoss;
            var currentScore = bossChallenge.GetCurrentScore();
            if (currentScore < bossChallenge.PointsRequiredForRanking) { return 0; }

            var ranking = bossChallenge.GetRanking();
            if (ranking == null)
            {
                return 0;
            }

            var myPosition = ranking.GetMyPosition();

            if (myPosition == null)
            {
                return 0;
            }
            return myPosition.Position;
        }

        protected override void SendRankingRequest(Action callback)
        {
            GameMaster.World.ChallengeBoss.SendGetRankingRequest(delegate
            {
                // Unity's overloaded null check skips the callback if this component was destroyed
                // while the request was pending.
                if (this != null)
                {
                    callback();
                }
            }, false);
        }

        protected override int GetRankFromInit()
        {
            // Rank delivered in init data, looked up under the hero_challenge_boss_rank key by the
            // current challenge boss ID.
            return InterEntity.Value<int>(null, false, "data", "hero_challenge_boss_rank", GameMaster.World.ChallengeBoss.ID);
        }
    }
}
