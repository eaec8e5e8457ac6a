/*
 * Shows one level page of a perk track. It fills slots with the perks that give a positive value
 * at that level and shows that level's reward items as pooled icons. It also sets the level label
 * and the previous and next arrows, marks the hero's current level, and writes a type-specific
 * info text. Reward icons are cached by display index and reused across Set calls until the object
 * is disabled, when they go back to the pool. Arrow clicks are forwarded to static actions that
 * the owner of the pages subscribes to.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;

namespace Questland
{
    public class PerksPerLevelSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private List<SinglePerkSlotBehaviour> _perkSlots = null;
        [SerializeField] private RectTransform _rewardsParent = null;
        [SerializeField] private int _iconSize = 0;
        [SerializeField] private TextMeshProUGUI _perkLevel = null;
        [SerializeField] private GameObject _nextBtn = null;
        [SerializeField] private GameObject _prevBtn = null;
        [SerializeField] private GameObject _yourCurrentPerks = null;
        [SerializeField] private TextMeshProUGUI _rewardInfo = null;

        /// <summary>
        /// Static, so one subscriber receives arrow clicks from every instance of this slot.
        /// </summary>
        public static Action OnClickNext;
        public static Action OnClickPrev;

        /// <summary>
        /// The same mask is used to fetch icons from the pool and as the elements each icon
        /// removes.
        /// </summary>
        public static QLItemIcon.RemovableElement IconsPoolType = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price
                                    | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Frame | QLItemIcon.RemovableElement.Level;

        private Perks _perks;
        private int _level;
        /// <summary>
        /// Icons keyed by the position they fill in the reward row, not by item.
        /// </summary>
        readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();
        private PoolObjectsSaver _saver;

        private void Awake()
        {
            // Guarded so only one PoolObjectsSaver is added to the rewards parent.
            if (_saver == null)
            {
                _saver = _rewardsParent.gameObject.AddComponent<PoolObjectsSaver>();
            }
        }


        private void OnDisable()
        {
            // Hands every cached icon back to the pool whenever the page is hidden.
            PoolsManagerBehaviour.ReturnIcons(_spawnedIcons);
        }

        public void Set(Perks perks, int level)
        {
            _perks = perks;
            _level = level;

            // The current-level marker shows only when perks exist and their CurrentLevel equals
            // this page's level.
            _yourCurrentPerks.ChangeActive(_perks != null && _perks.CurrentLevel() == _level);
            
            SetupSlots();
            SetupRewards();
            SetupLevelLabel();
            SetupNextButtons();
            SetupTypeSpecifics();
        }

        private void SetupTypeSpecifics()
        {
            // With no perks, or a type other than the three listed, the info text is cleared.
            if (_perks == null)
            {
                _rewardInfo.text = string.Empty;
                return;
            }

            switch (_perks.Type)
            {
                case "vip_status":
                    _rewardInfo.text = Lexicon.GetByTextTag("I_PERK_SPECIFIC_REWARD_INFO_VIP_STATUS");
                    break;
                case "guild_level":
                    _rewardInfo.text = Lexicon.GetByTextTag("I_PERK_SPECIFIC_REWARD_INFO_GUILD_LEVEL");
                    break;
                case "fame_level":
                    _rewardInfo.text = Lexicon.GetByTextTag("I_PERK_SPECIFIC_REWARD_INFO_FAME_LEVEL");
                    break;
                default:
                    _rewardInfo.text = string.Empty;
                    break;
            }
        }

        private void SetupNextButtons()
        {
            if (_perks == null)
            {
                _nextBtn.gameObject.Deactivate();
                _prevBtn.gameObject.Deactivate();
                return;
            }
            // Levels are treated as starting at 1. For example, with PossibleLevels 5, level 1
            // hides the previous arrow and level 5 hides the next arrow.
            _prevBtn.gameObject.ChangeActive(_level > 1);
            _nextBtn.gameObject.ChangeActive(_level < _perks.PossibleLevels);
        }

        private void SetupLevelLabel()
        {
            _perkLevel.text = _level.ToString();
        }

        private void SetupRewards()
        {
            // No perks, no reward for this level or an empty item list all hide the whole reward
            // row.
            var reward = _perks != null ? _perks.GetRewardForPerkLevel(_level) : null;
            if (reward == null)
            {
                _rewardsParent.gameObject.Deactivate();
                return;
            }

            var items = reward.ItemsWithCurrencies;
            if (items == null || items.Count <= 0)
            {
                _rewardsParent.gameObject.Deactivate();
                return;
            }

            _rewardsParent.gameObject.Activate();

            // Every cached icon is hidden first. For example, if the last level showed four items
            // and this one has two, icons 2 and 3 stay hidden.
            DisableAllIcons();

            // index counts only non-null items, so icons fill the row without gaps while i walks
            // the full list.
            int index = 0;
            for (int i = 0, len = items.Count; i < len; i++)
            {
                var item = items[i];
                if (item == null)
                {
                    continue;
                }

                var icon = GetIcon(index);
                if (icon == null)
                {
                    GLog.Warning("Icon is null");
                    // Stops at the first icon the pool cannot supply, so later items are not
                    // shown.
                    break;
                }
                index++;
                icon.Set(new QLItemIcon.Config
                {
                    Item = item,
                    ElementsToRemove = IconsPoolType,
                    IconSize = _iconSize,
                    OnItemSelected = l => { item.ShowPopup(); }
                });
                icon.gameObject.Activate();
            }
        }

        private void DisableAllIcons()
        {
            foreach (var spawnedIcon in _spawnedIcons)
            {
                spawnedIcon.Value.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Fetches an icon from the pool under the rewards parent only the first time an index is
        /// needed; later calls reuse the cached one.
        /// </summary>
        private QLItemIcon GetIcon(int index)
        {
            QLItemIcon icon;
            if (!_spawnedIcons.TryGetValue(index, out icon))
            {
                icon = PoolsManagerBehaviour.GetIcon(IconsPoolType, _rewardsParent);
                _spawnedIcons[index] = icon;
            }
            return icon;
        }

        private void SetupSlots()
        {
            var perkList = _perks != null ? _perks.PerksList : null;

            // Slots are hidden before the empty check, so slots left from the previous level
            // disappear even when this level has no perks.
            DeactivateAllSlots();

            if (perkList == null || perkList.Count <= 0)
            {
                return;
            }

            int index = 0;
            for (int i = 0, len = perkList.Count; i < len; i++)
            {
                var perk = perkList[i];
                // Perks worth zero or less at this level are skipped and do not take up a slot.
                if (perk.ValueForLevel(_level) <= 0)
                {
                    continue;
                }

                // When more perks qualify than there are slots, a warning is logged and the rest
                // are dropped.
                if (_perkSlots.Count <= index)
                {
                    GLog.Warning("Not enough perk slots prepared");
                    break;
                }
                var slot = _perkSlots[index];
                if (slot == null)
                {
                    GLog.Warning("slot is null");
                    break;
                }
                slot.SetPerk(perk, _level);
                slot.gameObject.Activate();
                index++;
            }

        }

        private void DeactivateAllSlots()
        {
            for (int i = 0, len = _perkSlots.Count; i < len; i++)
            {
                var slot = _perkSlots[i];
                slot.gameObject.Deactivate();
            }
        }

        public void OnClickNextBtn()
        {
            // Checked for null because nothing may have subscribed to the static action.
            if (OnClickNext != null)
            {
                OnClickNext();
            }
        }

        public void OnClickPrevBtn()
        {
            if (OnClickPrev != null)
            {
                OnClickPrev();
            }
        }
    }
}
