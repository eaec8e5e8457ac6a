/*
 * Draws one item slot of a bonus link. It shows either an item frame or an orb frame, in an active
 * or an inactive state, plus the icon of the equipment slot that the link needs. SetEquipSlotIcon
 * picks which icon is visible and remembers the slot. SetIsOrb switches the kind of frame and
 * resets it to inactive. SetAcive toggles the frames and tints the remembered icon, so the icon
 * must be set before SetAcive for the tint to apply.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class MultiplierItemSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _itemSlotInactive;
        [SerializeField] private GameObject _itemSlotActive;

        [SerializeField] private GameObject _orbSlotInactive;
        [SerializeField] private GameObject _orbSlotActive;

        [SerializeField] private Image[] _equipSlotsIcons;
        [SerializeField] private Color _equipSlotIconActiveColor;
        [SerializeField] private Color _equipSlotIconInactiveColor;


        private bool _isOrb;

        /// <summary>
        /// Stored so SetAcive can tint the same icon; the tint is skipped while this is Unknown.
        /// </summary>
        private GearItem.EquipSlot _slot;

        public void SetEquipSlotIcon(GearItem.EquipSlot equipSlot)
        {
            _slot = equipSlot;
            // Every icon is hidden first, so at most one is visible; Unknown and Glyphs leave all
            // of them hidden.
            foreach (var equipSlotIcon in _equipSlotsIcons)
            {
                equipSlotIcon.gameObject.SetActive(false);
            }

            var slotIcon = GetSlotIcon(equipSlot);
            if (slotIcon != null)
            {
                slotIcon.gameObject.SetActive(true);
            }
        }

        public void SetIsOrb(bool isOrb)
        {
            _isOrb = isOrb;
            // Resetting to inactive makes the frames match the new orb flag at once.
            SetAcive(false);
        }

        public void SetAcive(bool isActive)
        {
            // For any pair of inputs exactly one of the four frames is on. For example, isActive
            // true with _isOrb false turns on only _itemSlotActive.
            _itemSlotInactive.SetActive(!isActive && !_isOrb);
            _itemSlotActive.SetActive(isActive && !_isOrb);

            _orbSlotInactive.SetActive(!isActive && _isOrb);
            _orbSlotActive.SetActive(isActive && _isOrb);

            if (_slot != GearItem.EquipSlot.Unknown)
            {
                var slotIcon = GetSlotIcon(_slot);
                if (slotIcon != null)
                {
                    var color = isActive ? _equipSlotIconActiveColor : _equipSlotIconInactiveColor;
                    slotIcon.color = color;
                }
            }
        }


        /// <summary>
        /// Each equip slot maps to a fixed index, so the inspector order of _equipSlotsIcons must
        /// be Chest 0, Hands 1, Head 2, MainHand 3, OffHand 4, Ring 5, Legs 6, Talisman 7, Amulet
        /// 8, with at least nine entries.
        /// </summary>
        [CanBeNull]
        private Image GetSlotIcon(GearItem.EquipSlot equipSlot)
        {
            switch (equipSlot)
            {
                case GearItem.EquipSlot.Unknown:
                case GearItem.EquipSlot.Glyphs:
                    return null;

                case GearItem.EquipSlot.Head:
                    return _equipSlotsIcons[2];
                case GearItem.EquipSlot.Chest:
                    return _equipSlotsIcons[0];
                case GearItem.EquipSlot.Hands:
                    return _equipSlotsIcons[1];
                case GearItem.EquipSlot.Legs:
                    return _equipSlotsIcons[6];
                case GearItem.EquipSlot.Ring:
                    return _equipSlotsIcons[5];
                case GearItem.EquipSlot.Amulet:
                    return _equipSlotsIcons[8];
                case GearItem.EquipSlot.MainHand:
                    return _equipSlotsIcons[3];
                case GearItem.EquipSlot.OffHand:
                    return _equipSlotsIcons[4];
                case GearItem.EquipSlot.Talisman:
                    return _equipSlotsIcons[7];

                default:
                    return null;
            }
        }
    }
}
