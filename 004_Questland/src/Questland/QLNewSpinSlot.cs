/*
 * Fills one wheel segment from a SpinInfo.Slot. An item slot gets a clickable item icon placed
 * where the slot image was, and that image is hidden. Any other slot shows a sprite loaded from
 * the slot's Url, plus an amount label. Each of the three setup steps also clears what a previous
 * slot left, so the same segment can be set up again.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewSpinSlot : MonoBehaviour
    {
        [SerializeField] private Image _slotGraphic;
        [SerializeField] private TextMeshProUGUI _amountLabel;

        private SpinInfo.Slot _slot;
        private QLItemIcon _itemIcon;

        public void Setup(SpinInfo.Slot slot)
        {
            _slot = slot;

            SetupSlotAmount();
            SetupSlotAsset();
            SetupItemIcon();
        }
        
        /// <summary>
        /// A null slot, or a slot without an item, hides any existing icon. Otherwise the icon is
        /// created once under the slot graphic's parent and reused on later Setup calls.
        /// </summary>
        private void SetupItemIcon()
        {
            if (_slot == null || _slot.Item == null)
            {
                if (_itemIcon != null)
                {
                    _itemIcon.gameObject.Deactivate();
                }
                
                return;
            }
            
            if (_itemIcon == null)
            {
                _itemIcon = ResourceLoader.CreateIcon(_slotGraphic.transform.parent);
                // Adds a GraphicRaycaster to the icon object so its graphics can be hit by UI
                // raycasts, which the OnItemSelected popup click depends on.
                _itemIcon.gameObject.AddComponent<GraphicRaycaster>();
            }

            QLItemIcon.Config config = new QLItemIcon.Config()
            {
                Item = _slot.Item,
                IconSize = 75,
                ElementsToRemove = QLItemIcon.RemovableElement.Level,
                OnItemSelected = itemId =>
                {
                    _slot.Item.ShowPopup();
                }
            };

            _itemIcon.Set(config);

            // Copying the graphic's local position and rotation places the icon exactly where the
            // hidden slot image sits on the wheel.
            _itemIcon.transform.localPosition = _slotGraphic.transform.localPosition;
            _itemIcon.transform.localRotation = _slotGraphic.transform.localRotation;
            _itemIcon.gameObject.Activate();
        }

        private void SetupSlotAsset()
        {
            // The sprite is cleared first so that a null slot leaves an empty image instead of the
            // previous slot's sprite.
            _slotGraphic.sprite = null;
            
            if (_slot == null)
            {
                return;
            }

            if (_slot.Item != null)
            {
                _slotGraphic.gameObject.Deactivate();
                return;
            }
            
            ResourceLoader.CreateSpinSpriteIcon(_slot.Url, _slotGraphic);
            _slotGraphic.gameObject.Activate();
        }

        private void SetupSlotAmount()
        {
            // An amount is shown only for non-item slots with a positive amount, as "x" followed
            // by the BigNumberSymbolicated text; item slots rely on their icon instead.
            if (_slot == null || _slot.Amount <= 0 || _slot.Item != null)
            {
                _amountLabel.text = String.Empty;
                return;
            }

            _amountLabel.text = "x" + StringFormatter.BigNumberSymbolicated(_slot.Amount);
        }
    }
}
