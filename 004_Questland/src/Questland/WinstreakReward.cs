/*
 * One winstreak tier: its number, the wins it requires, its reward, and whether the hero's
 * winstreak has reached it. The two helper methods reach the previous tier by index Number - 2 in
 * the sorted list from PvpRewards. That is the previous tier when Numbers run 1, 2, 3 in order.
 * Claim claims the reward only when the tier is reached.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class WinstreakReward : DataObject<WinstreakRewardData>
    {
        public int Number => Data.Number;
        public int RequairedWinstreak => Data.RequairedWinstreak;
        public Reward Reward => Create<Reward>(Data.RankingReward);
        /// <summary>
        /// Reached when the current winstreak is at least the required one; nothing here records
        /// whether the reward was claimed.
        /// </summary>
        public bool IsTaken => RequairedWinstreak <= GameMaster.World.Winstreak.Winstreak;

        public int GetNumberOfRequairedWinsInLastTier()
        {
            List<WinstreakReward> winstreakRewards = GameMaster.World.PvpRewards.GetWinstreakRewards();
            
            if (winstreakRewards == null || winstreakRewards.Count <= 0)
            {
                return 0;
            }

            if (Number == 1)
            {
                return 0;
            }

            // Number 3 gives index 1, the second tier in the sorted list.
            int lastTierNumber = Number - 2;

            // An index past the end of the list gives 0.
            if (winstreakRewards.Count <= lastTierNumber)
            {
                return 0;
            }

            return winstreakRewards[lastTierNumber].RequairedWinstreak;
        }
        
        public int GetEnemiesNumberDifferenceBetweenLastTier()
        {
            List<WinstreakReward> winstreakRewards = GameMaster.World.PvpRewards.GetWinstreakRewards();
            
            if (winstreakRewards == null || winstreakRewards.Count <= 0)
            {
                return 0;
            }

            if (Number == 1)
            {
                // The first tier has no previous tier, so the difference is counted from zero.
                return RequairedWinstreak;
            }
            
            int lastTierNum = Number - 2;

            if (winstreakRewards.Count <= lastTierNum)
            {
                return 0;
            }

            // A tier needing 6 wins after one needing 3 gives 3.
            return RequairedWinstreak - winstreakRewards[lastTierNum].RequairedWinstreak;
        }

        public void Claim(Action onFinish = null)
        {
            // Below the required winstreak nothing is claimed, but onFinish is still invoked.
            if (RequairedWinstreak > GameMaster.World.Winstreak.Winstreak)
            {
                onFinish?.Invoke();
                return;
            }
            
            Reward.Claim();
            
            onFinish?.Invoke();
        }
    }
}
