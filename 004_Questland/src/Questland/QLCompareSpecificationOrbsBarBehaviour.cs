/*
 * Fills the orb row of the comparison popup. For each item, docked orbs are looked up only if the
 * item is equipped on the hero. The first Health, Attack and Defence orb are picked from each
 * list. Each pair goes to one stat row, with the right item's orb passed first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class QLCompareSpecificationOrbsBarBehaviour : MonoBehaviour
    {
        [SerializeField] private List<QLCompareSpecificationSingleOrbStatBehaviour> _stats;

        private GearItem _leftItem;
        private GearItem _rightItem;
        
        public void Setup(GearItem leftItem, GearItem rightItem)
        {
            _leftItem = leftItem;
            _rightItem = rightItem;
            
            SetupOrbStats();
        }

        private void SetupOrbStats()
        {
            // An item that is not equipped on the hero gets an empty orb list, so its rows receive
            // null orbs.
            List<GearItem> leftOrbs = _leftItem != null && _leftItem.EquippedOn == GearItem.EquipedPlace.Hero
                ? GameMaster.World.HeroProfileItems.GetDockedOrbs(_leftItem.UserID, _leftItem.Slot)
                : new List<GearItem>();
            
            List<GearItem> rightOrbs = _rightItem != null && _rightItem.EquippedOn == GearItem.EquipedPlace.Hero
                ? GameMaster.World.HeroProfileItems.GetDockedOrbs(_rightItem.UserID, _rightItem.Slot)
                : new List<GearItem>();
            
            GearItem leftHealthOrb = GetOrbOfTypeFromList(GearItem.StatType.Health, leftOrbs);
            GearItem leftAttackOrb = GetOrbOfTypeFromList(GearItem.StatType.Attack, leftOrbs);
            GearItem leftDefenceOrb = GetOrbOfTypeFromList(GearItem.StatType.Defence, leftOrbs);
            GearItem rightHealthOrb = GetOrbOfTypeFromList(GearItem.StatType.Health, rightOrbs);
            GearItem rightAttackOrb = GetOrbOfTypeFromList(GearItem.StatType.Attack, rightOrbs);
            GearItem rightDefenceOrb = GetOrbOfTypeFromList(GearItem.StatType.Defence, rightOrbs);

            // _stats must hold at least three rows, in Health, Attack, Defence order. Only these
            // three orb types are looked up.
            _stats[0].Setup(rightHealthOrb, leftHealthOrb);
            _stats[1].Setup(rightAttackOrb, leftAttackOrb);
            _stats[2].Setup(rightDefenceOrb, leftDefenceOrb);
        }

        /// <summary>
        /// Returns the first orb of the given type, or null when the list has none.
        /// </summary>
        private GearItem GetOrbOfTypeFromList(GearItem.StatType type, List<GearItem> orbs)
        {
            for (int i = 0, c = orbs.Count; i < c; i++)
            {
                if (orbs[i].GetOrbType() == type)
                {
                    return orbs[i];
                }
            }

            return null;
        }
    }
}
