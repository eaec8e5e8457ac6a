/*
 * Represents one configured row of multiplier slots and reports which items the player has
 * inserted into it. Slot definitions come from the row's own entity. Inserted items are read from
 * the shared inserted-items list and filtered by row number, so every query reads the whole list.
 */
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone;

namespace Questland
{
    public class BattleEventMultipliersRow : InfoEntityData
    {
        private const string TAG_INSERTED_ITEMS = "hero_battleevent_multiply_slots";
        private readonly int _row;

        public const string TAG_INSERTED_ITEMS_ROWS = "rows";
        private readonly InterEntity _insertedItemsEntity;

        public BattleEventMultipliersRow(InterEntity entity,int row) : base(entity)
        {
            _row = row;
            // Points at the inserted-items list for all rows, not at this row's entity.
            _insertedItemsEntity = new InterEntity(false, "data", TAG_INSERTED_ITEMS, TAG_INSERTED_ITEMS_ROWS);
        }

        /// <summary>
        /// Maps slot number to item id for this row. It returns null when the list is missing or
        /// empty, and an empty dictionary when no entry belongs to this row. Two entries for the
        /// same slot leave the last one.
        /// </summary>
        public Dictionary<int, long> GetInsertedItems()
        {
            if (!_insertedItemsEntity.IsValid || _insertedItemsEntity.ChildrenCount() <= 0)
            {
                GLog.Info("Inserted items is not valid or children count == 0");
                return null;
            }

            var items = _insertedItemsEntity.GetMyChildren(
                entity => new InsertedMultiplierItem(entity));

            if (items == null || items.Count == 0)
            {
                GLog.Info("items == null or count == 0");
                return null;
            }

            var list = new Dictionary<int, long>();

            for (int i = 0, iCount = items.Count; i < iCount; i++)
            {
                var item = items[i];

                if (item.RowId != _row)
                {
                    continue;
                }

                list[item.SlotNumber] = item.ItemId;
            }

            return list;

        }

        public Dictionary<int, BattleEventMultiplierSlot> GetSlots()
        {
            var slots = new Dictionary<int, BattleEventMultiplierSlot>();

            // Slot ids start at 1 and follow child order. They must line up with the slot numbers
            // in the inserted-items list for GetInsertedItem to find a slot's item.
            int id = 1;
            Entity.GetChildren(entity =>
            {
                slots[id] = new BattleEventMultiplierSlot(new InterEntity(entity, false), _row, id);
                id++;
                return 0;
            });

            return slots;
        }

        public GearItem GetInsertedItem(int slot)
        {
            if (_insertedItemsEntity == null)
            {
                return null;
            }

            var dic = GetInsertedItems();

            if (dic == null)
            {
                return null;
            }

            long itemId;
            if (!dic.TryGetValue(slot, out itemId))
            {
                return null;
            }

            return GameMaster.World.Items.GetItem(itemId);
        }

        /// <summary>
        /// Resolves each inserted item id through the item store and ignores ids with no loaded
        /// item.
        /// </summary>
        public bool IsItemTemplateAlreadyInserted(uint itemTemplateID)
        {
            Dictionary<int, long> dic = GetInsertedItems();

            if (dic == null)
            {
                return false;
            }

            foreach (var kp in dic)
            {
                var id = kp.Value;
                var item = GameMaster.World.Items.GetItem(id);

                if (item != null &&
                    item.TemplateID == itemTemplateID)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
