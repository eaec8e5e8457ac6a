/*
 * Keeps secret-code reward tiers, one per Type and RequiredPoints pair, and reports which tier the
 * hero can claim or is working toward. Tiers are split into MyCode and OtherCode lists in Objects
 * order. The ...MyCodes, MyCurrentReward and IsMyRewardReady methods test the OtherCode tiers
 * against Hero.Data.SecretCodesByOthers. The ...OtherCodes, OtherReward and IsOtherRewardReady
 * methods test the MyCode tiers against SecretCodesByMe. Each IsTaken check builds a new Reward
 * through the tier's Reward property.
 */
using Tornelia.Stone.Network;
using System.Collections.Generic;

namespace Questland
{
    public class SecretCodes : MultiDataContainer<SecretCodeReward, SecretCodeRewardData>
    {
        protected override bool AreSame(SecretCodeRewardData a, SecretCodeRewardData b)
        {
            // A tier is identified by both fields together, so one Type can hold several point
            // thresholds.
            return a.Type == b.Type && a.RequiredPoints == b.RequiredPoints;
        }

        protected override SecretCodeReward Create(SecretCodeRewardData data)
        {
            return DataObject<SecretCodeRewardData>.Create<SecretCodeReward>(data);
        }

        /// <summary>
        /// Returns the first tier matching both fields, or null.
        /// </summary>
        public SecretCodeReward GetSecretCodeReward(SecretCodeType type, int requiredPoints)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                if (Objects[i].Type == type && Objects[i].RequiredPoints == requiredPoints)
                {
                    return Objects[i];
                }
            }
            return null;
        }

        public List<SecretCodeReward> GetAllMyRewards()
        {
            List<SecretCodeReward> _retList = new List<SecretCodeReward>();

            for (int i = 0; i < Objects.Count; i++)
            {
                if (Objects[i].Type == SecretCodeType.MyCode)
                {
                    _retList.Add(Objects[i]);
                }
            }

            return _retList;
        }

        public List<SecretCodeReward> GetAllOtherRewards()
        {
            List<SecretCodeReward> _retList = new List<SecretCodeReward>();

            for (int i = 0; i < Objects.Count; i++)
            {
                if (Objects[i].Type == SecretCodeType.OtherCode)
                {
                    _retList.Add(Objects[i]);
                }
            }

            return _retList;
        }

        /// <summary>
        /// Returns the index, within the OtherCode list, of the first tier whose RequiredPoints the
        /// count has reached and whose reward is not taken. It returns -1 when there is none. With
        /// thresholds 5, 10 and 20, 12 codes and the 5 tier taken, the result is 1.
        /// </summary>
        public int GetCurrentRewardIndexMyCodes()
        {
            var codesUsed = GameMaster.Hero.Data.SecretCodesByOthers;
            var rewards = GetAllOtherRewards();

            if (rewards == null)
                return -1;

            for (int i = 0; i < rewards.Count; i++)
            {
                if (codesUsed >= rewards[i].RequiredPoints && !rewards[i].Reward.IsTaken)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the first untaken tier the count has not yet reached, which is the next goal;
        /// tiers that are reached but unclaimed are passed over. With thresholds 5, 10 and 20 and
        /// 12 codes, the result is the 20 tier.
        /// </summary>
        public SecretCodeReward MyCurrentReward()
        {
            var codesUsed = GameMaster.Hero.Data.SecretCodesByOthers;
            var rewards = GetAllOtherRewards();

            if (rewards == null)
                return null;

            for (int i = 0; i < rewards.Count; i++)
            {
                if (codesUsed < rewards[i].RequiredPoints && !rewards[i].Reward.IsTaken)
                    return rewards[i];
            }

            return null;
        }

        /// <summary>
        /// Applies the same test as GetCurrentRewardIndexMyCodes and reports whether any tier
        /// passes it.
        /// </summary>
        public bool IsMyRewardReady()
        {
            var codesUsed = GameMaster.Hero.Data.SecretCodesByOthers;
            var rewards = GetAllOtherRewards();

            if (rewards == null)
                return false;

            for (int i = 0; i < rewards.Count; i++)
            {
                if (codesUsed >= rewards[i].RequiredPoints && !rewards[i].Reward.IsTaken)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Works like GetCurrentRewardIndexMyCodes, but over the MyCode tiers and SecretCodesByMe.
        /// </summary>
        public int GetCurrentRewardIndexOtherCodes()
        {
            var codesUsed = GameMaster.Hero.Data.SecretCodesByMe;
            var rewards = GetAllMyRewards();

            if (rewards == null)
                return -1;

            for (int i = 0; i < rewards.Count; i++)
            {
                if (codesUsed >= rewards[i].RequiredPoints && !rewards[i].Reward.IsTaken)
                    return i;
            }

            return -1;
        }

        public SecretCodeReward OtherReward()
        {
            var codesUsed = GameMaster.Hero.Data.SecretCodesByMe;
            var rewards = GetAllMyRewards();

            if (rewards == null)
                return null;

            for (int i = 0; i < rewards.Count; i++)
            {
                if (codesUsed < rewards[i].RequiredPoints && !rewards[i].Reward.IsTaken)
                    return rewards[i];
            }

            return null;
        }

        public bool IsOtherRewardReady()
        {
            var codesUsed = GameMaster.Hero.Data.SecretCodesByMe;
            var rewards = GetAllMyRewards();

            if (rewards == null)
                return false;

            for (int i = 0; i < rewards.Count; i++)
            {
                if (codesUsed >= rewards[i].RequiredPoints && !rewards[i].Reward.IsTaken)
                    return true;
            }

            return false;
        }
    }
}
