/*
 * One inspector-configured tier of the multipliers panel. Setup finds its row by RowId, fills the
 * slot views with the row's slots and hides whatever cannot be used. Slots must already be
 * assigned by the panel before Setup runs.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    [Serializable]
    public class EventMultiplierTier
    {
        public int RowId;
        public List<EventBattleModifierSlotBehaviour> Slots;
        public GameObject GameObject;

        private BattleEventMultipliersRow _row;

        public void Setup()
        {
            // A missing row hides the whole tier GameObject, and its slots stay untouched.
            _row = GameMaster.World.BattleEvent.EventMultipliers.GetRow(RowId);

            if (_row == null)
            {
                GameObject.Deactivate();
                return;
            }
            
            GameObject.Activate();

            var slots = _row.GetSlots();

            var slotNumber = 0;
            foreach (var slot in slots)
            {
                // Extra row slots beyond the views are dropped after an error. The second argument
                // marks the last view in the list, not the last row slot.
                if (slotNumber >= Slots.Count)
                {
                    GLog.Error("To small amount of slots");
                    break;
                }
                
                Slots[slotNumber].Setup(slot.Value, slotNumber == Slots.Count-1);
                slotNumber++;
            }
            
            // Example: 2 row slots and 4 views leave views 2 and 3 deactivated.
            for(var i = slotNumber; i < Slots.Count; i++)
                Slots[i].gameObject.Deactivate();

        }
    }
}
