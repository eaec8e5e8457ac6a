/*
 * Reads a battle-event bonus slot entry stored as a positional array: indexes 0 to 3 hold
 * gear-slot names, 4 the bonus type name and 5 the bonus value. Slot names are turned into
 * GearItem.EquipSlot values on each read. GetEquiptSlotForSlot picks one slot by zero-based index,
 * and GetSlotsCount counts the filled slots once and caches the answer.
 */
using Tornelia.Stone.Utils;

namespace Questland
{
    public class BattleEventBonusSlot : InfoEntityData
    {
        

        public BattleEventBonusSlot(DataEntity.InterEntity entity, int row, int id) : base(entity)
        {
        }

        private string Slot1String
        {
            get { return Entity.Value<string>(false, 0); }
        }

        private string Slot2String
        {
            get { return Entity.Value<string>(false, 1); }
        }

        private string Slot3String
        {
            get { return Entity.Value<string>(false, 2); }
        }

        private string Slot4String
        {
            get { return Entity.Value<string>(false, 3); }
        }

        private string BonusTypeString
        {
            get { return Entity.Value<string>(false, 4); }
        }

        public int BonusValue
        {
            get { return Entity.Value<int>(false, 5); }
        }


        public EventBonusType BonusType
        {
            get { return ServerDictionary.BonusType(BonusTypeString); }
        }

        public GearItem.EquipSlot Slot1
        {
            get { return GetSlotFromString(Slot1String); }
        }

        public GearItem.EquipSlot Slot2
        {
            get { return GetSlotFromString(Slot2String); }
        }

        public GearItem.EquipSlot Slot3
        {
            get { return GetSlotFromString(Slot3String); }
        }

        public GearItem.EquipSlot Slot4
        {
            get { return GetSlotFromString(Slot4String); }
        }

        public string GetBonusValueString()
        {
            return EventBonusTypeHelper.FormatBonusString(BonusType, BonusValue);
        }

        /// <summary>
        /// Zero-based: 0 gives Slot1 and 3 gives Slot4, while any other index, including a negative
        /// one, gives Unknown.
        /// </summary>
        public GearItem.EquipSlot GetEquiptSlotForSlot(int slotIndex)
        {
            switch (slotIndex)
            {
                case 0:
                    return Slot1;
                case 1:
                    return Slot2;
                case 2:
                    return Slot3;
                case 3:
                    return Slot4;
                default:
                    return GearItem.EquipSlot.Unknown;
            }
        }
        /// <summary>
        /// Set by the first GetSlotsCount call and never cleared, so a later change to the entry
        /// does not change the count.
        /// </summary>
        private int? _slotsCount;
        public int GetSlotsCount()
        {

            // Counts slots up to the first one that reads as None, so a None in Slot3 gives 2 even
            // if Slot4 is set; with no None the count is 4. A null or empty slot string reads as
            // Unknown, not None, and does not end the count.
            if (!_slotsCount.HasValue)
            {
                var result = 4;
                if (Slot1 == GearItem.EquipSlot.None)
                {
                    result = 0;
                }
                else if (Slot2 == GearItem.EquipSlot.None)
                {
                    result = 1;
                }
                else if (Slot3 == GearItem.EquipSlot.None)
                {
                    result = 2;
                }
                else if (Slot4 == GearItem.EquipSlot.None)
                {
                    result = 3;
                }

                _slotsCount = result;
            }
            return _slotsCount.Value;
        }

        private GearItem.EquipSlot GetSlotFromString(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return GearItem.EquipSlot.Unknown;
            }

            return ServerDictionary.GearSlot(s);
        }

    }
}
