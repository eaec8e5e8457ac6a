/*
 * Describes one claimable milestone on a quests group's roadmap: the points needed at position 0,
 * reward items at position 1 and a graphics id at position 2, with its list key kept as Index.
 * Claimed and claimable states are judged against the hero's record for the owning group, which is
 * looked up through HeroQuestsGroups when it is not passed in. ClaimReward sends one collect
 * request per instance and can show the reward first. After the reply it waits one frame, then
 * checks whether all milestones are claimed and the next group in the chain should be queued for
 * display.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using JetBrains.Annotations;

namespace Questland
{
    // milestones are for roadmap that can be claimed
    public class QuestsGroupMilestoneTier : InfoEntityData
    {
        private int _index;
        
        private QuestsGroup _questGroup;
        /// <summary>
        /// Set by ClaimReward before sending and never cleared in this class. Because QuestsGroup
        /// caches its milestone objects, a second claim on the same tier does nothing.
        /// </summary>
        private bool _claimRequestSent;

        public class Item : InfoEntityData
        {
            public Item(InterEntity entity) : base(entity)
            {
            }

            public uint TemplateId => Entity.Value<uint>(0);
            public int Amount => Entity.Value<int>(1);
        }

        public QuestsGroupMilestoneTier(QuestsGroup questGroup, InterEntity entity, int index) : base(entity)
        {
            _index = index;
            _questGroup = questGroup;
        }

        public long RequiredPoints => Entity.Value<long>(0);

        [CanBeNull]
        public List<Item> Rewards
        {
            get
            {
                // Read again on every access; GenerateReward turns each item into a GearItem.
                return Entity.GetChildren(entity => new Item(entity), 1);
            }
        }

        [CanBeNull]
        public Reward GenerateReward()
        {
            var questGroupRewards = Rewards;
            
            // With no reward items, the result is no Reward object at all rather than an empty
            // one.
            if (questGroupRewards == null || questGroupRewards.Count == 0)
            {
                return null;
            }
            
            var reward = new Reward();
            for (int i = 0; i < questGroupRewards.Count; i++)
            {
                var item = questGroupRewards[i];

                var baseItem = GearItem.CreateItem(item.TemplateId, item.Amount);
                reward.AddCustomItem(baseItem);
            }

            return reward;
        }

        public int CustomGraphicsId => Entity.Value<int>(2);

        public int Index => _index;

        public bool CanBeClaimed()
        {
            if (_questGroup == null)
            {
                return false;
            }

            var heroGroup = GameMaster.World.HeroQuestsGroups.Get(_questGroup.GroupID);
            if (heroGroup == null)
            {
                return false;
            }

            return CanBeClaimed(heroGroup);
        }

        public bool CanBeClaimed(HeroQuestsGroup heroQuestsGroup)
        {
            if (heroQuestsGroup == null)
            {
                return false;
            }
            
            if (IsClaimed(heroQuestsGroup))
            {
                return false;
            }
            
            // A milestone is reached when the total score is at least RequiredPoints. For example,
            // with 500 needed and 620 scored, the milestone is claimable unless already claimed.
            return heroQuestsGroup.GetTotalScore() >= RequiredPoints;
        }

        public bool IsClaimed()
        {
            if (_questGroup == null)
            {
                return false;
            }
            
            var heroGroup = GameMaster.World.HeroQuestsGroups.Get(_questGroup.GroupID);
            if (heroGroup == null)
            {
                return false;
            }

            return IsClaimed(heroGroup);
        }

        public bool IsClaimed(HeroQuestsGroup heroQuestsGroup)
        {
            if (heroQuestsGroup == null)
            {
                return false;
            }

            // Claimed state is looked up by the zero-based Index, while the claim request sends
            // Index + 1.
            return heroQuestsGroup.IsMilestoneClaimed(Index);
        }
        
        /// <summary>
        /// Callback will be called after response is received
        /// </summary>
        public void ClaimReward([CanBeNull] Action callback, [CanBeNull] Reward reward)
        {
            if (_claimRequestSent)
            {
                GLog.Info("Claim request already sent");
                return;
            }
            GLog.Info("Sending ClaimReward request");
            _claimRequestSent = true;
            
            if (GameMaster.Flags.ShowMilestoneReward && reward != null)
            {
                // The reward is shown when the request is sent, before the server replies.
                RewardsPopupParser.MilestoneRewardShowed = true;
                reward.Show();
            }
            
            var request = new CollectQuestsGroupMilestoneRequest(_questGroup.GroupID, Index + 1);
            
            GameMaster.Network.SendRequest(request, fourthRequest =>
            {
                // Runs when the reply arrives; a null callback is skipped, as the CanBeNull
                // attribute allows.
                callback?.Invoke();
                
                // Checking the next group is delayed by one frame so the current group state is refreshed first
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => TryToShowNextGroup(), this));
            }, true);
        }

        private void TryToShowNextGroup()
        {
            if (_questGroup == null)
            {
                GLog.Warning("Could not check if should show next quest group: quests group is null ");
                return;
            }

            var heroGroup = _questGroup.GetHeroQuestsGroup();
            if (heroGroup == null)
            {
                GLog.Warning("Could not check if should show next quest group: hero quests group is null");
                return;
            }
            
            // Nothing is queued until every milestone of the current group has been claimed.
            if(!heroGroup.AreAllMilestonesClaimed()) 
            {
                return;
            }

            // A non-positive NextQuestsGroupInChain marks the end of the chain.
            if (_questGroup.NextQuestsGroupInChain <= 0)
            {
                return;
            }

            var questsGroup = GameMaster.World.QuestsGroups.Get(_questGroup.NextQuestsGroupInChain);
            if (questsGroup == null)
            {
                GLog.Warning("Could not find next quests group to show.", "ID: ", _questGroup.NextQuestsGroupInChain);
                return;
            }
            
            questsGroup.EnqueueToShowNextTime();
        }
    }
}
