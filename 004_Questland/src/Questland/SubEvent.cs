/*
 * Wraps one subevent of the current event and answers questions about its rewards, milestones,
 * rankings, free uses and seen state. Reward and milestone lookups follow two paths. When the
 * world's EventNew uses the new events system, they build EventMilestone objects from
 * NewMilestones and apply taken flags from EventNew.MilestonesTaken; otherwise they read the
 * Rewards list and the plain Milestones values. Activity comes from the owning tab's start and
 * expiry, and seen state is kept in GameplaySettings.EventsSeen, keyed by tab id and subevent
 * type.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone;

namespace Questland
{
	public class SubEvent: DataObject<SubEventData>, IComparable
	{
		public int TabId
		{
			get { return Data.TabId; }
		}

		public SubeventType Type
		{
			get { return Data.Type; }
		}

		public SubeventFlowType FlowType
		{
			get { return Data.FlowType; }
		}

		public List<int> Milestones
		{
			get {
			    return Data.Milestones;
			}
		}

		public AssetBundleInfo AssetBundleInfo
		{
			get
			{
				return GameMaster.Resources.GetAssetBundleInfo(Data.GraphicsID);
			}
		}

		public List<Reward> Rewards
		{
			get
			{
				// Null results from Create are skipped, so the list can be shorter than
				// Data.Rewards and its indices need not match it.
				var result = new List<Reward>();
				for (int i = 0, count = Data.Rewards.Count; i < count; ++i)
				{
					Reward reward = DataObject<RewardData>.Create<Reward>(Data.Rewards[i]);
					if (reward != null)
					{
						result.Add(reward);
					}
				}
				return result;
			}
		}
		public List<Reward> RankingRewards
		{
			get
			{
				var result = new List<Reward>();
				for (int i = 0, count = Data.RankingRewards.Count; i < count; ++i)
				{
					Reward reward = DataObject<RewardData>.Create<Reward>(Data.RankingRewards[i]);
					if (reward != null)
					{
						result.Add(reward);
					}
				}
				return result;
			}
		}

		public Reward GetReward(int index)
		{
			// In the new system, index is a 0-based milestone index; in the old one, it indexes
			// Data.Rewards. Out-of-range indices give null in both cases.
			if (GameMaster.World.EventNew.IsUsingNewEventsSystem)
			{
			    EventMilestone milestone = GetMilestone(index);
			    return milestone == null ? null : milestone.Reward;
			}
            if (index < 0 || index >= Data.Rewards.Count)
			{
				return null;
			}

			return DataObject<RewardData>.Create<Reward>(Data.Rewards[index]);
		}

		public bool HasReward(int index)
		{
			// Always checks Data.Rewards, whichever events system is in use.
			return index >= 0 && index < Data.Rewards.Count;
		}

		public bool IsRewardToTake(int index)
		{
			return HasReward(index) && !Data.Rewards[index].IsTaken;
		}

	    public int GetMilestoneRequiredValue(int milestoneIndex)
	    {
            if (GameMaster.World.EventNew.IsUsingNewEventsSystem)
            {
                EventMilestone milestone = GetMilestone(milestoneIndex);
                return milestone == null ? 0 : milestone.RequiredValue;
            }
	        // Out-of-range indices give 0 on both paths.
	        if (milestoneIndex < 0 || milestoneIndex >= Milestones.Count)
	        {
	            return 0;
	        }

	        return Milestones[milestoneIndex];
	    }

	    /// <summary>
	    /// The main reward is the last one: the final milestone's reward in the new system,
	    /// otherwise the last entry of Data.Rewards. Returns null when there are none.
	    /// </summary>
	    public Reward GetMainReward()
		{
            if (GameMaster.World.EventNew.IsUsingNewEventsSystem)
            {
                List<EventMilestone> milestones = GetMilestones();
                if (milestones == null || milestones.Count <= 0)
                {
                    return null;
                }
                return milestones[milestones.Count - 1].Reward;
            }
            if (Data.Rewards.Count > 0)
			{
				return DataObject<RewardData>.Create<Reward>(Data.Rewards[Data.Rewards.Count - 1]);
			}
			return null;
		}

		public int RewardsCount()
		{
			return Data.Rewards.Count;
		}

		public int CompareTo(object obj)
		{
			// Objects that are not SubEvents compare as equal. SubEvents sort by ascending
			// Priority, which GetSubEventsForThisTab relies on.
			if (!(obj is SubEvent))
			{
				return 0;
			}
			var e = (SubEvent)obj;
			return Data.Priority.CompareTo(e.Data.Priority);
		}

	    public EventTab GetTab()
	    {
	        return GameMaster.World.EventNew.GetTab(TabId);
	    }

	    public List<EventMilestone> GetMilestones()
	    {
            var milestones = new List<EventMilestone>();
	        List<bool> milestonesTaken;
            // A missing entry leaves milestonesTaken null, and each reward then keeps the IsTaken
            // value from its data.
            GameMaster.World.EventNew.MilestonesTaken.TryGetValue(Type, out milestonesTaken);
	        for (int i = 0, count = Data.NewMilestones.Count; i < count; ++i)
	        {
	            EventMilestone milestone = DataObject<EventMilestoneData>.Create<EventMilestone>(Data.NewMilestones[i]);
	            milestone.Number = i + 1;
	            milestones.Add(milestone);
                // Flags are applied by position: flag i goes to milestone i, and milestones beyond
                // the end of the flag list are left untouched.
                if (milestonesTaken != null && i < milestonesTaken.Count)
                    milestone.Reward.Data.IsTaken = milestonesTaken[i];
	        }

	        return milestones;
	    }

        /// <summary>
        /// Builds a single milestone the same way as GetMilestones, numbered i + 1, or returns null
        /// when i is out of range.
        /// </summary>
        public EventMilestone GetMilestone(int i)
        {
            if (i < 0 || i >= Data.NewMilestones.Count)
            {
                return null;
            }
            List<bool> milestonesTaken;
            GameMaster.World.EventNew.MilestonesTaken.TryGetValue(Type, out milestonesTaken);
            var milestone = DataObject<EventMilestoneData>.Create<EventMilestone>(Data.NewMilestones[i]);
            milestone.Number = i + 1;
            if (milestonesTaken != null && i < milestonesTaken.Count)
                milestone.Reward.Data.IsTaken = milestonesTaken[i];
            return milestone;
        }

	    public long TopRankingPlayerId
	    {
            get
            {
                TopEventRankingPlayer player = GameMaster.World.EventNew.TopPlayers.GetTopPlayerBySubEventType(Type);
                // These three properties read the top player for this subevent's type and fall
                // back to 0 or an empty string when there is none.
                return player == null
                    ? 0
                    : player.HeroId;
            }
        }

        public string TopRankingPlayerName
        {
            get
            {
                TopEventRankingPlayer player = GameMaster.World.EventNew.TopPlayers.GetTopPlayerBySubEventType(Type);
                return player == null
                    ? string.Empty
                    : player.Name;
            }
        }

        public string TopRankingPlayerGuildShortcut
        {
            get
            {
                TopEventRankingPlayer player = GameMaster.World.EventNew.TopPlayers.GetTopPlayerBySubEventType(Type);
                return player == null
                    ? string.Empty
                    : player.GuildShortcut;
            }
        }

        public Reward GetRankingMainReward()
	    {
            var rewards = RankingRewards;
	        if (rewards == null || rewards.Count == 0)
	        {
	            return null;
	        }

	        // Index 0 holds the reward for first place; see GetRankingReward.
	        return rewards[0];
	    }

		// Subevent type specific
		public Chest Chest
		{
			get
			{
				return Data.Chest == null ? null : DataObject<ChestData>.Create<Chest>(Data.Chest);
			}
		}

		public SpinInfo Spin
		{
			get
			{
				return Data.Spin == null ? null : DataObject<SpinInfoData>.Create<SpinInfo>(Data.Spin);
			}
		}

		public uint GetTemplateByIndex(int index)
		{
			if (index < 0 || index >= Data.FeaturedItemTemplateIds.Count)
			{
				GLog.Warning("Couldn't get item template for given index", new object[] { "Index number: " + index });
				return 0;
			}
			return Data.FeaturedItemTemplateIds[index];
		}

		public string GetCustomTextByIndex(int index)
		{
			if (index < 0 || index >= Data.CustomTexts.Count)
			{
				return string.Empty;
			}
			return Data.CustomTexts[index];
		}

		public int MilestoneProgress
		{
		    get { return GameMaster.World.EventNew.Progress.GetSubEventProgress(Type); }
		}

		public List<GearItem> BattleLoot
		{
			get
			{
				var gearItems = new List<GearItem>();
				for (int i = 0, count = Data.BattleCampaignLoot.Count; i < count; ++i)
				{
					gearItems.Add(DataObject<ItemData>.Create<GearItem>(Data.BattleCampaignLoot[i]));
				}
				return gearItems;
			}
		}

		public float ModifierValue
		{
			// The data value is divided by 100, so 25 becomes 0.25.
			get { return Data.ModifierValue/100f; }
		}

        public void SetMilestoneAsTaken(int milestoneIndex)
        {
            List<bool> taken;
            // Does nothing when no flag list exists for this type or the index is past its end;
            // milestoneIndex is 0-based.
            if (GameMaster.World.EventNew.MilestonesTaken.TryGetValue(Type, out taken) && taken.Count > milestoneIndex)
            {
                taken[milestoneIndex] = true;
            }
        }

	    public Reward GetRankingReward(int rankingPositionPosition)
	    {
	        // Positions are 1-based, so position 1 maps to index 0. A position of 0 or less maps
	        // to the last reward. With 3 rewards, position 0 gives index 2, position 3 gives index
	        // 2 and position 4 gives null.
	        int rankingRewardId = rankingPositionPosition - 1;

            var rewards = RankingRewards;
            if (rewards == null)
            {
                return null;
            }
            if (rankingRewardId < 0)
            {
                rankingRewardId = RankingRewards.Count - 1;
            }
            if (rewards.Count <= rankingRewardId || rankingRewardId < 0)
            {
                return null;
            }
	        return rewards[rankingRewardId];
	    }

        public EventRanking.RankingPosition GetLastRankingPosition()
        {
            // Returns null when this subevent has no ranking rewards, even if a ranking exists.
            var rewards = RankingRewards;
	        if (rewards == null || rewards.Count <= 0)
	        {
	            return null;
	        }

	        EventRanking ranking = GameMaster.World.EventNew.Ranking.GetRanking(Type);
	        if (ranking == null)
	        {
	            return null;
	        }

	        if (ranking.RankingPositions == null || ranking.RankingPositions.Count <= 0)
	        {
	            return null;
	        }
	        // The last entry is the lowest listed rank.
	        return ranking.RankingPositions[ranking.RankingPositions.Count - 1];
	    }

	    public bool IsWithSmallestPriorityInTab()
	    {
	        EventTab tab = GetTab();
	        if (tab == null)
	        {
	            return false;
	        }

	        // A tab holding the noob week answers true without comparing priorities.
	        if (tab.HasNoobWeek)
	        {
	            return true;
	        }

	        List<SubEvent> subEvents = tab.GetSubEventsForThisTab();
	        if (subEvents == null || subEvents.Count <= 0)
	        {
	            return false;
	        }
	        for (int i = 0, count = subEvents.Count; i < count; ++i)
	        {
	            // Entries of the same type, this subevent included, are skipped.
	            if (subEvents[i].Type == Type)
	            {
	                continue;
	            }

	            // True only when every other subevent in the tab has a strictly smaller Priority
	            // number: others at 1 and 2 with this one at 3 give true, and a tie at 3 gives
	            // false. An empty list or a missing tab gives false.
	            if (subEvents[i].Data.Priority >= Data.Priority)
	            {
	                return false;
	            }
	        }

	        return true;
	    }

        public bool IsWithBiggestPriorityInTab()
        {
            EventTab tab = GetTab();
            if (tab == null)
            {
                return false;
            }

            if (tab.HasNoobWeek)
            {
                return true;
            }

            List<SubEvent> subEvents = tab.GetSubEventsForThisTab();
            if (subEvents == null || subEvents.Count <= 0)
            {
                return false;
            }
            for (int i = 0, count = subEvents.Count; i < count; ++i)
            {
                if (subEvents[i].Type == Type)
                {
                    continue;
                }

                // True only when every other subevent has a strictly larger Priority number, so
                // this one sorts first under CompareTo. For example, this one at 1 with others at
                // 2 and 3 gives true.
                if (subEvents[i].Data.Priority <= Data.Priority)
                {
                    return false;
                }
            }

            return true;
        }

	    public bool HaveClaimAbleMilestone()
	    {
	        int progress = MilestoneProgress;
	        
            // Uses the new-system milestones whatever the system setting, so with no NewMilestones
            // the answer is false.
            var milestones = GetMilestones();
	        if (milestones.Count <= 0)
	        {
	            return false;
	        }

	        for (int i = 0, count = milestones.Count; i < count; ++i)
	        {
	            // Claimable means reached and not yet taken. With progress 50, a taken milestone
	            // at 30 and an untaken one at 50, the answer is true.
	            if (milestones[i].RequiredValue <= progress && !milestones[i].Reward.IsTaken)
	            {
	                return true;
                }
	        }
	        return false;
        }

        public bool IsActive()
        {
            EventTab tab = GetTab();
            if (tab == null)
            {
                return false;
            }
            // Activity comes from the owning tab's start and expiry; a subevent whose tab is not
            // found is inactive.
            return tab.HasStarted && !tab.IsExpired;
        }

        /// <summary>
        /// Free spins and free calls count only while the subevent is active; otherwise the hero
        /// stats are not consulted.
        /// </summary>
        public bool HaveFreeSpin()
        {
            return IsActive() && GameMaster.Hero.Stats.GetFreeEventSpinsForSubEventType(Type) > 0;
        }

        public bool HaveFreeCall()
        {
            return IsActive() && GameMaster.Hero.Stats.IsEventChestForFree(Type);
        }

	    public int FreeSpinsAmount()
	    {
	        return !IsActive() ? 0 : GameMaster.Hero.Stats.GetFreeEventSpinsForSubEventType(Type);
	    }

        public bool IsNewEvent()
        {
            Dictionary<int, List<SubeventType>> seenEvents = GameplaySettings.EventsSeen.Get();
            // TopupPremiumDaily subevents and inactive ones are never reported as new. Any other
            // subevent is new until its type is stored under its tab id in EventsSeen.
            if (IsActive() && Type != SubeventType.TopupPremiumDaily)
            {
                if (!seenEvents.ContainsKey(TabId) || !seenEvents[TabId].Contains(Type))
                {
                    return true;
                }
            }
            return false;
        }

        public void MarkAsSeen()
        {
            Dictionary<int, List<SubeventType>> seenEvents = GameplaySettings.EventsSeen.Get();
            // hasKey is read before Modify and used inside the callback to decide whether to
            // create the tab's list before adding the type.
            var hasKey = seenEvents.ContainsKey(TabId);
            if (hasKey && seenEvents[TabId].Contains(Type))
            {
                return;
            }
            GameplaySettings.EventsSeen.Modify(
                (Dictionary<int, List<SubeventType>> x) =>
                {
                    if (!hasKey)
                    {
                        x[TabId] = new List<SubeventType>();
                    }
                    x[TabId].Add(Type);
                    return x;
                });
        }
    }
}
