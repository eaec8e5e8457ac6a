using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// The boss of the boss challenge: its graphics, the hero's damage and place, the loot preview
    /// and the maintenance countdowns. The challenge runs until maintenance starts and the next
    /// boss comes when maintenance ends; both countdowns start when the data arrives.
    /// </summary>
    public class BossChallengeBossInfo : DataObject<BossChallengeBossInfoData>
    {
        public uint Id
        {
            get { return Data.Id; }
        }

        public string Name
        {
            get { return Data.Name; }
        }

        public int SmallGraphicId
        {
            get { return Data.SmallGraphicId; }
        }

        public int BigGraphicId
        {
            get { return Data.BigGraphicId; }
        }

        public int AvatarGraphicId
        {
            get { return Data.AvatarGraphicId; }
        }

        public int BigGraphicScaleBattle
        {
            get { return Data.BigGraphicScaleBattle; }
        }

        public int BigGraphicScalePanel
        {
            get { return Data.BigGraphicScalePanel; }
        }

        public long InflictedDamage
        {
            get { return Data.InflictedDamage; }
        }

        public long InflictedDamageMax
        {
            get { return Data.InflictedDamageMax; }
        }

        /// <summary>
        /// Zero-based place in the damage ranking.
        /// </summary>
        public int RankPosition
        {
            get { return Data.RankingPosition; }
        }

        public int LootTurns
        {
            get { return Data.LootTurns; }
        }

        /// <summary>
        /// The boss of the previous challenge; null when the reply had none.
        /// </summary>
        public BossChallengeBossInfo PrevBoss
        {
            get { return Create<BossChallengeBossInfo>(Data.PrevBoss); }
        }

        public List<GearItem> GetLootRewards()
        {
            var items = new List<GearItem>();
            if (Data.LootRewards == null)
            {
                return items;
            }
            for (int i = 0; i < Data.LootRewards.Count; i++)
            {
                items.Add(DataObject<ItemData>.Create<GearItem>(Data.LootRewards[i]));
            }
            return items;
        }

        public static List<RankingPosition> GetRankingPositions()
        {
            return GameMaster.World.Rankings.GetRankingPositions(RankingType.BossChallengeDamageRanking);
        }

        /// <summary>
        /// Starts both countdowns again from the seconds the server sent.
        /// </summary>
        public void ResetTimer()
        {
            Timer.ResetTimer(TimerType.BossChallengeChallenge, Data.MaintenanceStartIn);
            Timer.ResetTimer(TimerType.BossChallengeRespawn, Data.MaintenanceEndIn);
        }

        public int GetSecondsToMaintenanceStart()
        {
            return Timer.GetSecondsLeft(TimerType.BossChallengeChallenge);
        }

        public int GetSecondsToMaintenanceEnd()
        {
            return Timer.GetSecondsLeft(TimerType.BossChallengeRespawn);
        }

        /// <summary>
        /// Maintenance has started and not yet ended.
        /// </summary>
        public bool IsMaintenance()
        {
            return GetSecondsToMaintenanceStart() <= 0 && GetSecondsToMaintenanceEnd() > 0;
        }
    }
}
