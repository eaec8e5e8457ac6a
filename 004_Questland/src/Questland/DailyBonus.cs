/*
 * Works out which 30-reward block of the daily bonus list is shown and which of its entries count
 * as taken, using the hero's taken counter and the daily bonus timer. AllRewards first refreshes
 * every IsTaken flag through UpdateRewardsTaken, then picks the block and renumbers it from 1.
 * GetCurrentDay and CurrentReward scan that block in key order for the first untaken entry, and
 * CurrentReward gives null while the timer is still running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	using Tornelia.Stone.Network;
	using Tornelia.Stone.Extensions;

	public class DailyBonus : DataObject<DailyBonusData>
	{
        private const int REWARDS_COUNT = 30;

        public Dictionary<int, Reward> AllRewards()
        {
            UpdateRewardsTaken();

            // Rounds the taken count down to a multiple of 30: with 45 taken, 45/30*30 = 30, so
            // rewards 31 to 60 become days 1 to 30.
            var currentDay = GameMaster.Hero.Stats.DailyBonusRewardsTaken/REWARDS_COUNT*REWARDS_COUNT;

            // At an exact multiple such as 60, while the timer still runs, the block just finished
            // (31 to 60) stays on screen instead of moving ahead.
            if (GameMaster.Hero.Stats.DailyBonusRewardsTaken%REWARDS_COUNT == 0 &&
                Timer.GetSecondsLeft(TimerType.DailyBonus) > 0)
                currentDay -= REWARDS_COUNT;

            currentDay = Mathf.Max(currentDay, 0);
            currentDay = Mathf.Min(currentDay, Data.Rewards.Count - REWARDS_COUNT);

            var dict = new Dictionary<int, Reward>();

            foreach (var kvp in Data.Rewards.Each())
            {
                if (kvp.Key > currentDay && kvp.Key <= currentDay + REWARDS_COUNT)
                    dict[kvp.Key - currentDay] = DataObject<RewardData>.Create<Reward>(kvp.Value);
            }

            return dict;
        }

        public int RewardsCount()
        {
            return Data.Rewards.Count;
        }

        public int GetCurrentDay()
        {
            Dictionary<int, Reward> rewards = AllRewards();

            var keys = new List<int>(rewards.Keys);
            keys.Sort();

            foreach (int index in keys)
            {
                if (!rewards[index].IsTaken)
                {
                    return index;
                }
            }
            return -1;
        }

	    Reward GetNextAvailableReward()
	    {
	        Dictionary<int, Reward> rewards = AllRewards();

	        var keys = new List<int>(rewards.Keys);
	        keys.Sort();

	        foreach (int index in keys)
            {
                if (!rewards[index].IsTaken)
	            {
	                return rewards[index];
	            }
	        }
	        return null;
	    }

        /// <summary>
        /// Returns Reward obj if current reward available. Otherwise returns null.
        /// </summary>
        /// <returns>Reward or null</returns>
        public Reward CurrentReward()
	    {
	        return Timer.GetSecondsLeft(TimerType.DailyBonus) > 0 ? null : GetNextAvailableReward();
	    }

		public void UpdateRewardsTaken()
		{
			var taken = GameMaster.Hero.Stats.DailyBonusRewardsTaken;

			// Folds counts past the list size back by whole blocks; with a full count and an
			// expired timer, the last block is opened again.
			while (taken > Data.Rewards.Count)
				taken -= REWARDS_COUNT;

			var free = Timer.GetSecondsLeft(TimerType.DailyBonus) <= 0;

			if (taken == Data.Rewards.Count && free)
				taken -= REWARDS_COUNT;

			foreach (var kvp in Data.Rewards.Each())
				kvp.Value.IsTaken = kvp.Key <= taken;
		}
    }
}
