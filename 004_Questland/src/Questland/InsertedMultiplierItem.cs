/*
 * Reads one inserted-item entry, taking the row from key "y", the slot number from "x" and the
 * item id from "i".
 */
using DataEntity;

namespace Questland
{
    public class InsertedMultiplierItem : InfoEntityData
    {
        public InsertedMultiplierItem(InterEntity entity) : base(entity)
        {
        }

        public int RowId
        {
            get { return Value<int>(true, "y"); }
        }

        public int SlotNumber
        {
            get { return Value<int>(true,"x"); }
        }

        public long ItemId
        {
            get { return Value<long>(true, "i"); }
        }
    }
}
