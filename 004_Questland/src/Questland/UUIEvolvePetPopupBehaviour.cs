/*
 * Fills the pet-evolve popup for the GearItem passed to Show. It shows the pet now, a preview of
 * the same template one evolve level higher, the items required for that evolve, a max-level flag,
 * and the max skill level before and after. The two pet icons are created once and cached in
 * fields. Required-item icons come from a growing pool that is reused by index on each Show.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class UUIEvolvePetPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private RectTransform _itemIconOnCurrentLevel;
        [SerializeField] private RectTransform _itemIconOnNextLevel;
        [SerializeField] private RectTransform _gridForCurrencies;
        /// <summary>
        /// Applied only to the required-item icons. The pet icons take their size from their parent
        /// RectTransform.
        /// </summary>
        [SerializeField] private int _requiredItemIconSize = 80;
        [SerializeField] private SwitchBehaviour _maxLevel;

        [SerializeField] private TextMeshProUGUI _currentMaxLevelSkillUpgrade;
        [SerializeField] private TextMeshProUGUI _nextMaxLevelSkillUpgrade;

        /// <summary>
        /// Pool of required-item icons. It only grows, and entries not needed on a given Show stay
        /// deactivated.
        /// </summary>
        private readonly List<QLItemIcon> _spawnedIcons = new List<QLItemIcon>();
        private QLItemIcon _currentIcon;
        private QLItemIcon _nextIcon;
        private GearItem _pet;

        public override TweenBase Show(object parameter)
        {
            // A direct cast, so a non-GearItem parameter throws, while null is accepted and blanks
            // each element.
            _pet = (GearItem)parameter;
            Setup();
            return base.Show(parameter);
        }

        private void Setup()
        {
            SetupCurrentIcon();
            SetupNextIcon();
            SetupRequiredItemsForEvolve();
            SetupIsLevelMaxReached();
            SetupMaxSkillLevelUpgrades();
        }

        #region Elements Setup

        private void SetupMaxSkillLevelUpgrades()
        {
            _currentMaxLevelSkillUpgrade.text = _pet == null ? string.Empty : string.Format("MAX {0}", _pet.GetPetMaxSkillLevel());
            _nextMaxLevelSkillUpgrade.text = _pet == null ? string.Empty : string.Format("MAX {0}", _pet.GetPetMaxSkillLevelOnNextLevel());
        }

        private void SetupIsLevelMaxReached()
        {
            _maxLevel.SetValue(_pet != null && _pet.IsMaxPetEvolveLevelReached);
        }

        private void SetupRequiredItemsForEvolve()
        {
            // Every pooled icon is hidden first, so icons left over from a pet needing more items
            // stay hidden.
            for (int i = 0, cnt = _spawnedIcons.Count; i < cnt; i++)
            {
                _spawnedIcons[i].gameObject.Deactivate();
            }

            if (_pet == null)
            {
                _gridForCurrencies.gameObject.Deactivate();
                return;
            }
            var items = _pet.GetRequiredItemsForNextPetEvolve();
            if (items == null)
            {
                _gridForCurrencies.gameObject.Deactivate();
                return;
            }
            // Only non-null items take an icon index, so items [A, null, B] use pool icons 0 and 1
            // with no gap.
            var iconIndex = 0;
            _gridForCurrencies.gameObject.Activate();
            for (int i = 0, cnt = items.Count; i < cnt; i++)
            {
                var item = items[i];
                if (item == null)
                {
                    continue;
                }
                var icon = GetIcon(iconIndex);
                if (icon == null)
                {
                    // A null icon stops the fill, leaving the remaining items without icons.
                    return;
                }
                iconIndex++;

                // Unlike the pet icons, these keep the Amount element and force it to the required
                // amount.
                icon.Set(new QLItemIcon.Config
                {
                    Item = item,
                    IconSize = _requiredItemIconSize,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Selected |
                               QLItemIcon.RemovableElement.Frame | QLItemIcon.RemovableElement.Level |
                               QLItemIcon.RemovableElement.New | QLItemIcon.RemovableElement.Stats,
                    ForceAmount = item.Amount
                });
                icon.gameObject.Activate();
            }
        }

        /// <summary>
        /// Returns the pooled icon at the index if it exists. Otherwise it creates one under the
        /// currency grid and appends it, which keeps the indices contiguous as iconIndex rises by
        /// one.
        /// </summary>
        private QLItemIcon GetIcon(int index)
        {
            if (_spawnedIcons.Count > index)
            {
                return _spawnedIcons[index];
            }
            QLItemIcon icon = null;
            icon = GetIcon(_gridForCurrencies, ref icon);
            _spawnedIcons.Add(icon);
            return icon;
        }

        private void SetupCurrentIcon()
        {
            var icon = GetIcon(_itemIconOnCurrentLevel, ref _currentIcon);
            if (icon == null || _pet == null)
            {
                _currentIcon.gameObject.Deactivate();
                return;
            }
            // The icon size is the parent's width truncated to an int, e.g. 96.8 becomes 96.
            SetConfig(icon, _pet, (int)_itemIconOnCurrentLevel.sizeDelta.x);
        }

        private void SetupNextIcon()
        {
            var icon = GetIcon(_itemIconOnNextLevel, ref _nextIcon);
            if (icon == null || _pet == null)
            {
                _nextIcon.gameObject.Deactivate();
                return;
            }
            // Builds a separate item from the same template, with amount 1, as a preview. Its
            // evolve level is the pet's plus one, e.g. 3 becomes 4, and the real pet is left
            // unchanged.
            var nextEvolveItem = GearItem.CreateItem(_pet.TemplateID, 1);
            nextEvolveItem.Data.PetEvolveLevel = _pet.Data.PetEvolveLevel + 1;
            SetConfig(icon, nextEvolveItem, (int)_itemIconOnNextLevel.sizeDelta.x);
        }

        /// <summary>
        /// Hides enhance, selection, amount, frame, level, new and stats, so only the bare pet art
        /// is shown.
        /// </summary>
        private void SetConfig(QLItemIcon icon, GearItem item, int size)
        {
            var config = new QLItemIcon.Config
            {
                Item = item,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Selected |
                               QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Frame |
                               QLItemIcon.RemovableElement.Level | QLItemIcon.RemovableElement.New |
                               QLItemIcon.RemovableElement.Stats,
                IconSize = size
            };
            icon.Set(config);
        }

        /// <summary>
        /// Creates the icon only when the referenced field is still null and stores it back through
        /// ref, so repeated Shows reuse the same object.
        /// </summary>
        private QLItemIcon GetIcon(RectTransform parent, ref QLItemIcon icon)
        {
            if (icon != null)
            {
                return icon;
            }

            icon = ResourceLoader.CreateIcon(parent);
            return icon;
        }
        #endregion
    }
}
