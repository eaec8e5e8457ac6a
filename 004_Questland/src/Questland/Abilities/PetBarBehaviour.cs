/*
 * Shows the hero's equipped pets in up to three icon slots. Setup walks a fixed map from each pet
 * slot to a parent index and skips any index that has no parent in the serialized list. Icons are
 * created lazily by GetIcon and kept in _itemIcons, so repeated Setup calls reuse them. A parent
 * is hidden when it gets no icon or its slot holds no pet; otherwise it is shown and its icon is
 * set to that pet at _iconSize.
 */
using System.Collections.Generic;
using System.Linq;

using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland.Abilities
{
    public class PetBarBehaviour : MonoBehaviour
    {
        [SerializeField] private List<RectTransform> _iconParents;
        /// <summary>
        /// Passed to every icon as its size in the config built by SetupSlots.
        /// </summary>
        [SerializeField] private int _iconSize = 80;
        
        /// <summary>
        /// Fixed order of pet slots to parent indices 0, 1 and 2; _iconParents and _itemIcons are
        /// indexed by these values.
        /// </summary>
        private readonly Dictionary<GearItem.EquipSlot, int> _slotToIndex = new Dictionary<GearItem.EquipSlot, int>
        {
            {GearItem.EquipSlot.PetOne, 0},
            {GearItem.EquipSlot.PetTwo, 1},
            {GearItem.EquipSlot.PetThree, 2}
        };
        private readonly List<QLItemIcon> _itemIcons = new List<QLItemIcon>();
        
        public void Setup()
        {
            SetupSlots();
        }
        
        private void SetupSlots()
        {
            foreach (KeyValuePair<GearItem.EquipSlot,int> kvp in _slotToIndex)
            {
                int index = kvp.Value;
                GearItem.EquipSlot slot = kvp.Key;

                if (index >= _iconParents.Count)
                {
                    continue;
                }
                
                RectTransform iconParent = _iconParents[index];
                // Parent 0 gets icon 0, parent 1 gets icon 1, and so on, so slot data lines up
                // with the matching parent.
                QLItemIcon icon = GetIcon(index);
                
                if (icon == null)
                {
                    iconParent.gameObject.Deactivate();
                    continue;
                }

                GearItem petFromSlot = GameMaster.Hero.Gear.GetPetFromSlot(slot);
                if (petFromSlot == null)
                {
                    iconParent.gameObject.Deactivate();
                    continue;
                }
                
                iconParent.gameObject.Activate();
                
                icon.Set(new QLItemIcon.Config
                {
                    Item = petFromSlot,
                    IconSize = _iconSize
                });
            }
        }

        /// <summary>
        /// Creates at most one icon per call by appending to _itemIcons. The list position equals
        /// the parent index only when indices are asked for in the order 0, 1, 2. Returns null when
        /// the parent list is too short.
        /// </summary>
        private QLItemIcon GetIcon(int index)
        {
            if (index >= _iconParents.Count)
            {
                return null;
            }
            
            if (index >= _itemIcons.Count)
            {
                _itemIcons.Add(ResourceLoader.CreateIcon(_iconParents[index]));
            }

            return _itemIcons[index];
        }
    }
}
