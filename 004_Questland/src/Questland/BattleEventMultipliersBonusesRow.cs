/*
 * Wraps one row of the bonus configuration and lists its slots as BattleEventBonusSlot objects,
 * numbered from 1 in child order, each carrying the row number.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
    public class BattleEventMultipliersBonusesRow : InfoEntityData
    {
        private readonly int _row;

        public BattleEventMultipliersBonusesRow(InterEntity entity, int row) : base(entity)
        {
            _row = row;
        }

        public Dictionary<int, BattleEventBonusSlot> GetSlots()
        {
            var slots = new Dictionary<int, BattleEventBonusSlot>();

            int id = 1;
            Entity.GetChildren(entity =>
            {
                slots[id] = new BattleEventBonusSlot(entity, _row, id);
                id++;
                return 0;
            });

            return slots;
        }
    }
}
