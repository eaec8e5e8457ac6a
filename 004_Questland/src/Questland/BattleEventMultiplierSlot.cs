/*
 * Represents one multiplier slot in a battle-event row, identified by a row number and a slot id
 * that starts at 1, and lets gear be put into it or taken off. The slot's requirements are parsed
 * from its entity and cached. IsAbleToBeInserted combines them with the live event state, and both
 * InsertItem and GetItemsPossibleToInsert rely on it. Inserting and removing only send requests.
 * The current item is read back through BattleEventMultipliers.GetRow.
 */
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Tornelia.Stone;

namespace Questland
{
    public class BattleEventMultiplierSlot : InfoEntityData
    {
        /// <summary>
        /// Row number as passed to BattleEventMultipliers.GetRow, which builds rows 1 to 4.
        /// </summary>
        private readonly int _row;
        /// <summary>
        /// Slot id within the row, assigned from 1 in child order by
        /// BattleEventMultipliersRow.GetSlots and matched against the inserted item's slot number.
        /// </summary>
        private readonly int _id;
        /// <summary>
        /// Stays null until parsing succeeds, so a failed parse is tried again on the next
        /// GetRequirements call.
        /// </summary>
        private ModifierSlotRequirements _requirements;
        private static CraftComponentParser _componentParser;

        public BattleEventMultiplierSlot(InterEntity entity, int row, int id) : base(entity)
        {
            _id = id;
            _row = row;
        }

        /// <summary>
        /// One parser is created on first use and shared by every slot.
        /// </summary>
        private static CraftComponentParser ComponenentParser
        {
            get { return _componentParser ?? (_componentParser = new CraftComponentParser()); }
        }

        public int Row
        {
            get
            {
                return _row;
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// The checks run in order: the item and event availability, the presence of requirements,
        /// the event's multiplier data, whether any row already holds an item of the same template,
        /// and finally the requirements themselves with warnings off. With log set, the reason for
        /// a refusal goes to the log. GetItemsPossibleToInsert leaves logging off because it tests
        /// every item.
        /// </summary>
        private bool IsAbleToBeInserted(GearItem item, bool log = false)
        {
            if (item == null || !GameMaster.World.BattleEvent.IsEventAvailable())
            {
                if(log)
                    GLog.Info("item is null or event is not available");

                return false;
            }

            var requirements = GetRequirements();

            if (requirements == null)
            {
                if (log)
                    GLog.Info("Requirements are null or empty");

                return false;
            }

            var multipliers = GameMaster.World.BattleEvent.EventMultipliers;

            if (multipliers == null)
            {
                if (log)
                    GLog.Info("Event Multipliers are null");

                return false;
            }

            if (multipliers.IsItemTemplateAlreadyInserted(item.TemplateID))
            {
                if (log)
                    GLog.Info("Item Template id is already inserted: " + item.TemplateID);

                return false;
            }

            var meetRequirements = requirements.IsMeetingRequirements(item, false);

            if (log)
                GLog.Info("IsMeetingRequirement for given item: " + meetRequirements);

            return meetRequirements;
        }

        public ModifierSlotRequirements GetRequirements()
        {
            if (_requirements != null)
            {
                return _requirements;
            }

            // The craft component parser turns the slot entity's list value into
            // CraftSlotRequirements. That data is then wrapped as ModifierSlotRequirements so that
            // battle-event tokens get their own type rules.
            var obj = Entity.Value<List<object>>();

            if (obj != null)
            {
                var r = ComponenentParser.ParseToObject(obj) as CraftSlotRequirements;

                if (r != null)
                {
                    _requirements = DataObject<CraftSlotRequirementsData>.Create<ModifierSlotRequirements>(r.Data);
                }
            }

            return _requirements;
        }

        public void InsertItem(long id)
        {
            var item = GameMaster.World.Items.GetItem(id);

            if (item != null)
            {
                InsertItem(item);
            }
        }

        public GearItem GetInsertedItem()
        {

            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                return null;
            }

            var multipliers = GameMaster.World.BattleEvent.EventMultipliers;

            if (multipliers == null)
            {
                return null;
            }

            var row = multipliers.GetRow(_row);

            if (row == null)
            {
                return null;
            }

            return row.GetInsertedItem(_id);
        }

        public void InsertItem(GearItem item)
        {
            if (item == null)
            {
                return;
            }

            if (!IsAbleToBeInserted(item, true))
            {
                return;
            }

            GLog.Info("Trying to insert item: " + item.Name + " to slot " + _id + " in row number: "+_row);

            // Only the request is sent here, and GetInsertedItem keeps returning the earlier
            // contents until the inserted-items data changes.
            GameMaster.Network.SendRequest(new ItemPutOnEventMulSlotRequest(item.ID, _row, _id), null);
        }

        public void TakeOff()
        {
            // Nothing is sent when the slot is empty or the event is unavailable, and the take-off
            // request names only the item, not the row or slot.
            var itemWrapper = GetInsertedItem();

            if (itemWrapper == null)
            {
                return;
            }

            GameMaster.Network.SendRequest(new ItemTakeOffEventMulSlot(itemWrapper.ID),null);
        }

        public List<IItemModel> GetItemsPossibleToInsert()
        {
            var itemsList = new List<GearItem>(GameMaster.World.Items.GetAllItems());
            var newList = new List<IItemModel>();

            for (int i = 0, iCount = itemsList.Count; i < iCount; i++)
            {
                var item = itemsList[i];
                if (IsAbleToBeInserted(item))
                {
                    newList.Add(item);
                }
            }

            return newList;
        }
    }
}
