/*
 * Places reward icons into a fixed set of parent slots, one item per slot by index. It reuses
 * icons from earlier Setup calls, activates the used slots and deactivates the rest.
 */
using Tornelia.Stone;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLRewardIconsManager : ExtendedMonoBehaviour
    {
        #region Private fields

        [SerializeField] private Transform[] _iconsParents;
        [SerializeField] private int _forcedAmountFontSize = 0;
        [SerializeField] private int _iconsSize = 40;

        /// <summary>
        /// Indexed like _iconsParents. An icon created for slot i is stored at index i and reused
        /// on the next Setup call.
        /// </summary>
        private readonly List<QLItemIcon> _spawnedIcons = new List<QLItemIcon>();
        #endregion

        #region Constructor

        public QLRewardIconsManager() { }
        #endregion

        #region Methods

        public void Setup(GearItem[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Transform parent;
                // Items beyond the number of slots are logged and skipped.
                if (_iconsParents.Length > i)
                {
                    parent = _iconsParents[i];
                    if (parent == null)
                    {
                        GLog.Warning("Rewards parent is null", "index: ", _iconsParents.Length);
                        continue;
                    }
                }
                else
                {
                    GLog.Info("Could not fit reward", "parents count: ", _iconsParents.Length, " rewards count: ", items.Length);
                    continue;
                }

                QLItemIcon itemIcon = null;
                var emptySlot = false;
                // An entry that became null (a destroyed icon) is refilled in place, so the list
                // keeps its index alignment.
                if (_spawnedIcons.Count > i)
                {
                    itemIcon = _spawnedIcons[i];
                    if (itemIcon == null)
                    {
                        emptySlot = true;
                    }
                }

                if (itemIcon == null)
                {
                    itemIcon = ResourceLoader.CreateIconOptimizedRewardInfo(parent);
                    if (emptySlot)
                    {
                        _spawnedIcons[i] = itemIcon;
                    }
                    else
                    {
                        _spawnedIcons.Add(itemIcon);
                    }
                }

                _iconsParents[i].gameObject.SetActive(true);
                var item = items[i];
                SetupIcon(item, itemIcon);
            }

            // Slots past the item count are hidden, but their icons are kept for later calls.
            for (int i = items.Length; i < _iconsParents.Length; i++)
            {
                _iconsParents[i].gameObject.SetActive(false);
            }
        }

        private void SetupIcon(GearItem item, QLItemIcon itemIcon)
        {
            // A null item hides only the icon; its slot stays active.
            if (item == null)
            {
                itemIcon.gameObject.SetActive(false);
                return;
            }

            itemIcon.gameObject.SetActive(true);
            // Set is skipped when the template and amount already match, so repeated Setup calls
            // with the same rewards do nothing.
            if (itemIcon.Item != null && itemIcon.Item.TemplateID == item.TemplateID &&
                itemIcon.Item.Amount == item.Amount)
            {
                return;
            }
                
            itemIcon.Set(new QLItemIcon.Config
            {
                Item = item,
                OnItemSelected = x =>
                {
                    IItemModelGUIExtenstions.OnRewardTap(item, item.Amount);
                },
                IconSize = _iconsSize,
                ForceAmountFontSize = _forcedAmountFontSize,
                ShowLevel = false
            });
        }
        #endregion
    }
}
