/*
 * Fills one milestone card in the top-up popup. Setup takes a top-up premium sub-event and a
 * milestone index, reads the milestone's reward and required value, and places reward icons into a
 * fixed list of parent slots. Items, gold and premium currency are placed in that order and share
 * one running parent index passed by ref, so each kind continues where the previous stopped.
 * Rewards beyond the last parent are dropped; the gold and premium steps log a warning when that
 * happens. Icons are created once per parent index and kept in _spawnedIcons.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLNotEnoughTopupRewardBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private List<RectTransform> _itemIconParents;

        [SerializeField]
        private TMPro.TextMeshProUGUI _progressInfoNameLabel;

        [SerializeField]
        private TMPro.TextMeshProUGUI _progressInfoLabel;
        
        private SubEvent _subEvent;
        private int _milestoneIndex;
        /// <summary>
        /// Required value of the milestone, shown in the progress label; 0 when the sub-event gives
        /// none.
        /// </summary>
        private int _requairedValue;
        private Reward _reward;

        /// <summary>
        /// Icon per parent index, reused across Setup calls.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

        private EventProgress Progress => GameMaster.World.EventNew.Progress;
        
        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _progressInfoNameLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_DESCRIPTION_TOPUP");
            base.UpdateLocalization();
        }

        public void Setup(SubEvent subEvent, int milestoneIndex)
        {
            // Any other sub-event type is rejected, and the card keeps whatever it showed before.
            if (subEvent == null || subEvent.Type != SubeventType.TopupPremium)
            {
                Log.Message(MessageType.Warning, "Not Enough Topup Reward wrong subevent");
                return;
            }

            _subEvent = subEvent;
            _milestoneIndex = milestoneIndex;
            _reward = _subEvent?.GetReward(_milestoneIndex);
            _requairedValue = _subEvent?.GetMilestoneRequiredValue(_milestoneIndex) ?? 0;

            SetupRewards();
            SetupProgressInfoLabel();
        }

        private void SetupRewards()
        {
            int currentParentIndex = 0;
            // Every parent is hidden first so icons from an earlier milestone do not stay visible;
            // each placement step re-activates the parents it uses.
            for (int i = 0, count = _itemIconParents.Count; i < count; i++)
            {
                RectTransform icon = _itemIconParents[i];
                icon.gameObject.Deactivate();
            }
            
            // Order sets placement: with 4 parents and 3 items, the items take 0–2, gold takes 3,
            // and a premium reward then finds no parent and is only logged.
            SetupItemRewards(ref currentParentIndex);
            SetupGoldReward(ref currentParentIndex);
            SetupPremiumReward(ref currentParentIndex);
        }

        private void SetupProgressInfoLabel()
        {
            _progressInfoLabel.text = Lexicon.GetByTextTag("I_AT_LEAST_X_GEMS", new object[] {_requairedValue.ToString()});
        }
        
        private void SetupItemRewards(ref int currentParentIndex)
        {
            // Reward.Type is treated as a set of flags; the Items bit must be set for items to be
            // placed.
            if (_reward == null || (_reward.Type & Reward.RewardType.Items) != Reward.RewardType.Items)
            {
                return;
            }

            List<GearItem> rewardItems = _reward.AllItems();
            if (rewardItems == null || rewardItems.Count <= 0)
            {
                return;
            }

            int itemIconParentsCount = _itemIconParents.Count;
            // Stops when either the items or the parents run out; extra items are dropped without
            // a log.
            for (int i = 0, count = rewardItems.Count; i < count && currentParentIndex < itemIconParentsCount; i++)
            {
                GearItem item = rewardItems[i];
                _itemIconParents[currentParentIndex].gameObject.Activate();
                QLItemIcon icon = GetIconBehaviour(currentParentIndex);
                icon.Set(new QLItemIcon.Config
                {
                    Item = item,
                    ColliderEnabled = true,
                    IconSize = 60
                });
                
                ++currentParentIndex;
            }
        }
        
        private void SetupPremiumReward(ref int currentParentIndex)
        {
            if (_reward == null || (_reward.Type & Reward.RewardType.Premium) != Reward.RewardType.Premium)
            {
                return;
            }

            if (_itemIconParents.Count <= currentParentIndex)
            {
                Log.Message(MessageType.Warning, "too much rewards for Not Enough Reward slot in subevent of type: " + _subEvent.Type);
                return;
            }
            
            _itemIconParents[currentParentIndex].gameObject.Activate();

            // The gem amount is wrapped as a GearItem so the same icon widget can show it; boost,
            // enhance and level badges are turned off.
            var item = GearItem.CreateGemsItem(_reward.PremiumReward);
            var icon = GetIconBehaviour(currentParentIndex);

            icon.Set(new QLItemIcon.Config
            {
                Item = item,
                ShowBoost = false,
                ShowEnhance = false,
                ShowLevel = false,
                IconSize = 60
            });
            
            ++currentParentIndex;
        }
        
        private void SetupGoldReward(ref int currentParentIndex)
        {
            if (_reward == null || (_reward.Type & Reward.RewardType.Gold) != Reward.RewardType.Gold)
            {
                return;
            }

            if (_itemIconParents.Count <= currentParentIndex)
            {
                Log.Message(MessageType.Warning, "too much rewards for Not Enough Reward slot in subevent of type: " + _subEvent.Type);
                return;
            }
            
            _itemIconParents[currentParentIndex].gameObject.Activate();

            // Gold is wrapped the same way as gems, with the same badges turned off.
            var item = GearItem.CreateGoldItem(_reward.GoldReward);
            var icon = GetIconBehaviour(currentParentIndex);

            icon.Set(new QLItemIcon.Config
            {
                Item = item,
                ShowBoost = false,
                ShowEnhance = false,
                ShowLevel = false,
                IconSize = 60
            });
            
            ++currentParentIndex;
        }

        private QLItemIcon GetIconBehaviour(int index)
        {
            if (index < 0)
            {
                Log.Message(MessageType.Warning, "index < 0");
                return null;
            }
            
            QLItemIcon iconBehaviour;
            // A cached entry that has become null is replaced by a newly created icon.
            if (_spawnedIcons.TryGetValue(index, out iconBehaviour) && iconBehaviour != null)
            {
                return _spawnedIcons[index];
            }
            
            if (_itemIconParents.Count <= index)
            {
                Log.Message(MessageType.Warning, "too much rewards for Not Enough Reward slot in subevent of type: " + _subEvent.Type);
                return null;
            }
            
            // The new icon is created under the parent at this index and cached under that index.
            var iconBeh = ResourceLoader.CreateIcon(_itemIconParents[index]);
            if (iconBeh == null)
            {
                Log.Message(MessageType.Error, "Spawned icon doesnt have item icon behaviour.");
                return null;
            }
            
            _spawnedIcons[index] = iconBeh;
            return iconBeh;
        }
    }
}
