/*
 * A popup listing a tier's rewards. Show takes a Config with the tier setup and the tier, hides
 * every icon left from an earlier opening, then fills the normal rewards and, when a leader grid
 * is assigned, the leader rewards. Icons are created per slot index in two dictionaries and reused
 * across openings, so each grid only ever holds as many icons as its largest reward needed. The
 * header is the tier name, either translated or used as given depending on TranslateName, followed
 * by the localized rewards word.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Questland
{
    public class TierRewardsPopup : GenericPopupBehaviour
    {
        public class Config
        {
            public TiersSettings.TierSetup TierSetup;
            public ISingleTier Tier;
        }

        [SerializeField] private int _iconSize;
        [SerializeField] private RectTransform _gridForIcons;
        [SerializeField] private TextMeshProUGUI _tierNameAndRewards;
        [SerializeField] private RectTransform _gridForLeaderIcons;

        private Config _config;

        /// <summary>
        /// Keyed by slot index; entries are never removed, only deactivated and reused.
        /// </summary>
        private Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();
        private Dictionary<int, QLItemIcon> _spawnedLeaderIcons = new Dictionary<int, QLItemIcon>();
        
        public override TweenBase Show(object parameter)
        {
            _config = parameter as Config;
            SetupRewards();
            SetupTierName();
            return base.Show(parameter);
        }

        private void SetupTierName()
        {
            if (_config == null || _config.TierSetup == null)
            {
                _tierNameAndRewards.text = string.Empty;
                return;
            }

            string tierName;
            if (_config.TierSetup.TranslateName)
            {
                tierName = Lexicon.GetByTextTag(_config.TierSetup.TierNameTag);
            }
            else
            {
                tierName = _config.TierSetup.TierNameTag;
            }

            _tierNameAndRewards.text = tierName + " " + Lexicon.GetByTextTag("T_REWARDS");
        }

        private void SetupRewards()
        {
            // Runs first so that a shorter reward list than last time leaves no old icons visible.
            DisableAllRewardIcons();
            if (_config == null || _config.Tier == null)
            {
                return;
            }
            
            var reward = _config.Tier.GetReward();
            if (reward == null)
            {
                GLog.Warning("Reward for tier is null");
            }
            else
            {
                SetupReward(reward, GetIcon);   
            }
            
            // Leader rewards are shown only when a leader grid is assigned.
            if (_gridForLeaderIcons != null)
            {
                var leaderReward = _config.Tier.GetLeaderReward();
                if (leaderReward == null)
                {
                    GLog.Warning("Leader for tier is null");
                }
                else
                {
                    SetupReward(leaderReward, GetIconLeader);   
                }
            }
        }

        /// <summary>
        /// getIconFunc decides which grid and dictionary the icons come from.
        /// </summary>
        private void SetupReward(RewardInfo reward, Func<int, QLItemIcon> getIconFunc)
        {
            var items = reward.ItemsWithCurrencies;
            if (items == null || items.Count <= 0)
            {
                GLog.Warning("Reward for tier do not contain any item or items are null");
                return;
            }

            // slotID grows only for non-null items, so nulls leave no gaps: items [A, null, B]
            // fill slots 0 and 1.
            int slotID = 0;
            int i = 0, l = items.Count;
            while (i < l)
            {
                var iconForSlot = getIconFunc.Invoke(slotID);
                if (iconForSlot == null)
                {
                    // A null icon stops the filling of the remaining items.
                    return;
                }
                var item = items[i];
                if (item == null)
                {
                    ++i;
                    continue;
                }
                
                ++slotID;
                iconForSlot.gameObject.Activate();
                iconForSlot.Set(new QLItemIcon.Config
                {
                    Item = item,
                    IconSize = _iconSize,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
                        QLItemIcon.RemovableElement.Price |
                        QLItemIcon.RemovableElement.Selected |
                        QLItemIcon.RemovableElement.Frame |
                        QLItemIcon.RemovableElement.Level |
                        QLItemIcon.RemovableElement.New |
                        QLItemIcon.RemovableElement.Stats,
                    OnItemSelected = _ =>
                    {
                        // Each lambda captures its own loop item, so tapping an icon opens the
                        // popup for that item.
                        item.ShowPopup();
                        return;
                    }
                });
                ++i;
            }
            
        }

        private QLItemIcon GetIcon(int i)
        {
            if (_spawnedIcons.TryGetValue(i, out var icon))
            {
                return icon;
            }

            // Created under the grid the first time index i is asked for, then cached.
            icon = ResourceLoader.CreateIcon(_gridForIcons);
            _spawnedIcons[i] = icon;
            return icon;
        }
        
        private QLItemIcon GetIconLeader(int i)
        {
            if (_spawnedLeaderIcons.TryGetValue(i, out var icon))
            {
                return icon;
            }

            icon = ResourceLoader.CreateIcon(_gridForLeaderIcons);
            _spawnedLeaderIcons[i] = icon;
            return icon;
        }

        private void DisableAllRewardIcons()
        {
            foreach (var kvp in _spawnedIcons.Each())
            {
                kvp.Value.gameObject.Deactivate();
            }

            foreach (var kvp in _spawnedLeaderIcons.Each())
            {
                kvp.Value.gameObject.Deactivate();
            }
        }

        public void OnClickClose()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }
    }
}
