/*
 * Shows one item icon inside this RectTransform and fills two optional external labels with the
 * item's amount and name. Every Spawn overload builds a GearItem (or null) and ends in
 * Spawn(GearItem, ...). That method reuses the spawned icon while the element flags stay the same,
 * and recreates it when they change. Hide deactivates the icon but keeps it for the next Spawn.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLItemIconSpawner : ExtendedMonoBehaviour
    {
        #region Private fields

        [SerializeField] private TextMeshProUGUI _externalAmountLabel;
        [SerializeField] private TextMeshProUGUI _externalNameLabel;

        private QLItemIcon _spawnedItemIcon;
        private QLItemIconElements _spawnedIconElements;
        #endregion

        #region Constructor

        public QLItemIconSpawner() { }
        #endregion

        #region Methods

        public void Spawn(uint itemTemplateId, int amount, QLItemIconElements elements,
            Action<QLItemIcon.Config> configModifier = null)
        {
            // This is an unchecked cast, so a uint above int.MaxValue becomes negative and
            // produces an empty icon.
            Spawn((int) itemTemplateId, amount, elements, configModifier);
        }

        public void Spawn(int itemTemplateId, int amount, QLItemIconElements elements,
            Action<QLItemIcon.Config> configModifier = null)
        {
            GearItem item = null;
            // A template ID of 0 or below gives a null item. The icon is still shown with a config
            // whose Item is null, and both external labels are cleared.
            if (itemTemplateId > 0)
            {
                item = GearItem.CreateItem((uint) itemTemplateId, amount);
            }

            Spawn(item, elements, configModifier);
        }

        public void Spawn(GearItem item, QLItemIconElements elements, Action<QLItemIcon.Config> configModifier = null)
        {
            // Must run before the config is applied, because the icon may be replaced here.
            SpawnIconIfNeeded(elements);
            if (_externalAmountLabel != null)
            {
                _externalAmountLabel.text = item != null ? StringFormatter.BigNumberSymbolicated(item.Amount) : string.Empty;
            }
            if (_externalNameLabel != null)
            {
                _externalNameLabel.text = item != null ? item.Name : string.Empty;
            }
            // The defaults are set first, so configModifier can override IconSize or Item.
            var config = new QLItemIcon.Config
            {
                IconSize = GetSize(),
                Item = item
            };
            if (configModifier != null)
            {
                configModifier(config);
            }
            _spawnedItemIcon.Set(config);
        }

        private void SpawnIconIfNeeded(QLItemIconElements elements)
        {
            // The icon's element set is fixed when it is created, so changed flags force a new
            // icon.
            if (_spawnedIconElements != elements && _spawnedItemIcon != null)
            {
                Destroy(_spawnedItemIcon.gameObject);
                _spawnedItemIcon = null;
            }

            _spawnedIconElements = elements;

            if (_spawnedItemIcon == null)
            {
                _spawnedItemIcon = ResourceLoader.CreateIconOptimized(transform, elements);
            }
            _spawnedItemIcon.gameObject.ChangeActive(true);
        }

        /// <summary>
        /// Uses the larger side of sizeDelta; for example, 80×64 gives 80. The cast throws if the
        /// object has no RectTransform.
        /// </summary>
        private int GetSize()
        {
            var rectTransform = (RectTransform) transform;
            var sizeDelta = rectTransform.sizeDelta;
            return (int) Mathf.Max(sizeDelta.x, sizeDelta.y);
        }

        public void Hide()
        {
            if (_spawnedItemIcon != null)
            {
                _spawnedItemIcon.gameObject.ChangeActive(false);
            }
            if (_externalAmountLabel != null)
            {
                _externalAmountLabel.text = string.Empty;
            }
            if (_externalNameLabel != null)
            {
                _externalNameLabel.text = string.Empty;
            }
        }
        #endregion
    }
}
