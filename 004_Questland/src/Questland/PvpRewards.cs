/*
 * Builds reward objects from PvP reward data: league rewards by league number, winstreak tiers
 * sorted by Number, and league-advance rewards. CurrentWinstreakRewardNumber walks the sorted
 * tiers against the hero's current winstreak to find the tier in progress. PvpWinstreak and
 * WinstreakReward call back into these methods. Each call creates new objects from Data, so
 * nothing is cached here.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class PvpRewards : DataObject<PvpRewardsData>
    {
        public List<PvpReward> GetLeagueRewards(int leagueNumber)
        {
            // An unknown league number logs a warning and returns null rather than an empty list,
            // so callers must handle null.
            if (!Data.LeagueRewards.ContainsKey(leagueNumber))
            {
                Log.Message(MessageType.Warning, $"Can't get rewards by league number: {leagueNumber}");
                return null;
            }

            List<PvpRewardData> rewardDatas = Data.LeagueRewards[leagueNumber];
            List<PvpReward> rewards = new List<PvpReward>();

            foreach (var rewardData in rewardDatas.Each())
            {
                rewards.Add(Create<PvpReward>(rewardData));
            }

            return rewards;
        }
        
        public List<WinstreakReward> GetWinstreakRewards()
        {
            List<WinstreakReward> rewards = new List<WinstreakReward>();

            foreach (var rewardData in Data.WinstreakRewards.Each())
            {
                rewards.Add(Create<WinstreakReward>(rewardData));
            }
            
            // Sorted ascending by Number; CurrentWinstreakRewardNumber and WinstreakReward depend
            // on this order when they walk or index the list.
            rewards.Sort((reward, winstreakReward) => reward.Number.CompareTo(winstreakReward.Number));

            return rewards;
        }

        /// <summary>
        /// Returns the Number of the first tier whose required winstreak is not yet reached, the
        /// last tier's Number if all are reached, and 0 if there are no tiers. With tiers 1, 2, 3
        /// needing 3, 6 and 10 wins, a winstreak of 7 passes 1 and 2 and breaks at 3, giving 3; a
        /// winstreak of 12 also gives 3.
        /// </summary>
        public int CurrentWinstreakRewardNumber()
        {
            int winstreak = GameMaster.World.Winstreak.Winstreak;
            List<WinstreakReward> winstreakRewards = GetWinstreakRewards();
            int rewardNumber = 0;
            
            for (int i=0, c=winstreakRewards.Count; i < c; i++)
            {
                int requairedWinstreak = winstreakRewards[i].RequairedWinstreak;
                // Assigned before the check so the tier that causes the break is the one returned.
                rewardNumber = winstreakRewards[i].Number;
                    
                if (winstreak < requairedWinstreak)
                {
                    break;
                }
            }

            return rewardNumber;
        }

        public Reward GetLeagueAdvanceReward(int leagueNumber)
        {
            // Null is returned both for a missing league and for a league whose entry is null.
            if (Data.LeagueAdvanceRewards.TryGetValue(leagueNumber, out var rewardData) && rewardData != null)
            {
                return Create<Reward>(rewardData);
            }
                    
            return null;
        }

        /// <summary>
        /// Picks the entry with the highest league key above 0. Keys 1, 3 and 2 give the reward for
        /// 3. Keys of 0 or below are never chosen. The result is null if the chosen entry is null
        /// or there is none.
        /// </summary>
        public Reward GetRewardAfterUnrankedPromotion()
        {
            int leagueNumber = 0;
            RewardData latestPromotionReward = null;
            
            foreach (var entry in Data.LeagueAdvanceRewards)
            {
                if (entry.Key > leagueNumber)
                {
                    leagueNumber = entry.Key;
                    latestPromotionReward = entry.Value;
                }
            }
            
            return latestPromotionReward != null ? Create<Reward>(latestPromotionReward) : null;
        }
    }
}
