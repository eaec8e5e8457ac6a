/*
 * Serializable record that pairs a secret code type and point count with a reward.
 */
using System;
using UnityEngine;

namespace Questland
{
    [Serializable]
    public class SecretCodeRewardData
    {
        public SecretCodeType Type;
        public int RequiredPoints;
        public readonly RewardData Reward = new RewardData();
    }
}
