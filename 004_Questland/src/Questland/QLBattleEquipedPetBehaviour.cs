/*
 * Shows the icon of the pet equipped in one of three pet slots during battle. The slot is
 * configured as an int from 1 to 3 and mapped to EquipSlot by the Slot property. Setup stores the
 * pet and refreshes an item icon that is created under the icon parent on first use. A null pet
 * hides the icon.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class QLBattleEquipedPetBehaviour : MonoBehaviour
    {
        [Tooltip("1 - EquipSlot PetOne,\r\n2 - EquipSlot PetTwo\r\n3 - EquipSlot PetThree\r\n Serialized as int to prevent from enum serialization")]
        [SerializeField] [Range(1, 3)] private int _petKind;
        
        [SerializeField] private RectTransform _iconParent;

        private GearItem _pet;
        private QLItemIcon _icon;

        public GearItem.EquipSlot Slot
        {
            get
            {
                // Any value other than 1, 2 or 3 maps to Unknown.
                switch (_petKind)
                {
                    case 1:
                        return GearItem.EquipSlot.PetOne;
                    
                    case 2:
                        return GearItem.EquipSlot.PetTwo;
                    
                    case 3:
                        return GearItem.EquipSlot.PetThree;
                    
                    default:
                        return GearItem.EquipSlot.Unknown;
                }
            }
        }
        
        public void Setup(GearItem pet)
        {
           _pet = pet;
           SetupIcon();
        }

        private void SetupIcon()
        {
            var icon = GetIcon();

            if (icon == null)
            {
                GLog.Warning("Icon is null");
                return;
            }
            
            // With no pet the icon object is kept but hidden, so a later Setup can reuse it.
            if (_pet == null)
            {
                icon.gameObject.Deactivate();
                return;
            }

            icon.gameObject.Activate();
            // The icon size is taken from the parent's width.
            var config = new QLItemIcon.Config {Item = _pet, IconSize = (int) _iconParent.sizeDelta.x};
            _icon.Set(config);
        }

        private QLItemIcon GetIcon()
        {
            // Creates the icon on the first call and caches it. If creation returns null,
            // SetupIcon logs a warning and creation is tried again on the next Setup.
            return _icon ?? (_icon = ResourceLoader.CreateIcon(_iconParent));
        }
    }
}
