/*
 * Reads one hero's battle-event multiplier data from a server data entity: the current multiplier,
 * the items inserted into numbered rows and slots, and each row's active bonus. The constructor
 * binds the "rows" and "bonuses" children once. Every query then rebuilds its result from those
 * entities on each call, so nothing is cached. Item lookups go from slot entries to item IDs, then
 * to the owner hero's GearItem objects. Bonus lookups parse each bonus key as a row number.
 * Queries other than CurrentMultiplier give null, or false for IsValid, when the battle event is
 * not available.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using JetBrains.Annotations;

namespace Questland
{
    public class HeroEventMultipliersProfile : InfoEntityData
    {
        private readonly DataEntity.InterEntity _insertedItemsEntity;
        private readonly DataEntity.InterEntity _bonusesEntity;
        /// <summary>
        /// Item IDs are resolved against this hero's items, not the current player's.
        /// </summary>
        private readonly long _ownerHeroId;

        public HeroEventMultipliersProfile(DataEntity.InterEntity entity, long heroId) : base(entity)
        {
            _ownerHeroId = heroId;
            _insertedItemsEntity = new DataEntity.InterEntity(entity, false, "rows");
            _bonusesEntity = new DataEntity.InterEntity(entity, false, "bonuses");
        }

        public bool IsValid
        {
            get
            {
                if (!GameMaster.World.BattleEvent.IsEventAvailable())
                {
                    return false;
                }
                int childrenCount = Entity.GetMyChildren(entity => 0).Count;
                return childrenCount >= 0;
            }
        }

        public float CurrentMultiplier
        {
            get
            {
                // Reads the "multiplier" key directly and does not check whether the event is
                // available.
                return DataEntity.InterEntity.Value<float>(Entity, false, "multiplier");
            }

        }

        /// <summary>
        /// Returns a map of slot number to GearItem for one row. It returns null when the profile
        /// is invalid or no inserted items exist. Items that the hero's profile items no longer
        /// hold are skipped, so the map can have fewer entries than the row has slots.
        /// </summary>
        private Dictionary<int, GearItem> GetInsertedItemsInRow(int row)
        {
            if (!IsValid)
            {
                return null;
            }

            var rowItemsIds = GetInsertedItemsInRowInternal(row);
            if (rowItemsIds == null)
            {
                GLog.Info("Inserted items are null");
                return null;
            }

            var rowItems = new Dictionary<int, GearItem>();
            foreach (var i in rowItemsIds)
            {
                var item = GameMaster.World.HeroProfileItems.GetItem(i.Value, _ownerHeroId);
                if (item == null)
                {
                    GLog.Warning("Can't find item inserted in hero event multipliers profile in hero profile items");
                    continue;
                }
                rowItems.Add(i.Key, item);
            }

            return rowItems;
        }


        /// <summary>
        /// Returns a map of slot number to item ID for one row. It returns null when there are no
        /// inserted entries at all, and an empty map when entries exist but none is in this row. If
        /// two entries share a slot in the row, the later one overwrites the earlier.
        /// </summary>
        private Dictionary<int, long> GetInsertedItemsInRowInternal(int row)
        {
            if (!IsValid)
            {
                return null;
            }

            if (!_insertedItemsEntity.IsValid || _insertedItemsEntity.ChildrenCount() <= 0)
            {
                GLog.Info("Inserted items is not valid or children count == 0");
                return null;
            }

            var items = _insertedItemsEntity.GetMyChildren(entity => new InsertedMultiplierItem(entity));
            if (items == null || items.Count == 0)
            {
                GLog.Info("items == null or count == 0");
                return null;
            }
            var rowList = new Dictionary<int, long>();
            for (int i = 0, count = items.Count; i < count; i++)
            {
                var item = items[i];
                if (item.RowId != row)
                {
                    continue;
                }

                rowList[item.SlotNumber] = item.ItemId;
            }
            return rowList;
        }

        private List<BattleEventActiveBonus> GetActiveBonuses()
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                return null;
            }

            List<BattleEventActiveBonus> rowList = new List<BattleEventActiveBonus>();
            // The callback's return value is discarded. Each child key is a row number, and each
            // child's bonuses are appended to one flat list.
            _bonusesEntity.GetMyChildrenWithKeys((entity, key) =>
            {
                int row = 0;
                // Keys that do not parse as integers are logged and skipped, so one bad key does
                // not stop the other rows.
                if (!Converter.TryConvert(key, ref row))
                {
                    GLog.Warning("Cannnot parse row");
                    return 0;
                }

                RowBonuses rowBonuses = new RowBonuses(entity, row);

                rowList.AddRange(rowBonuses.GetAll());
                return 0;
            });

            return rowList;
        }

        [CanBeNull]
        public BattleEventActiveBonus GetActiveBonus(int row)
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                return null;
            }

            List<BattleEventActiveBonus> activeBonus = GetActiveBonuses();
            if (activeBonus == null || activeBonus.Count == 0)
            {
                return null;
            }

            // Returns the first bonus whose Row matches. Any later bonuses for the same row are
            // ignored.
            foreach (var x in activeBonus)
            {
                if (x.Row == row)
                {
                    return x;
                }
            }
            return null;
        }

        public GearItem GetItemEquippedInSlot(int row, int sloNo)
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                return null;
            }
            var rowItems = GetInsertedItemsInRow(row);

            if (rowItems == null)
            {
                GLog.Info("There are no items inserted for this player");
                return null;
            }
            GearItem foundItem;
            // When the slot is empty, TryGetValue leaves foundItem null, so the method returns
            // null after logging.
            if (!rowItems.TryGetValue(sloNo, out foundItem))
            {
                GLog.Info($"There is no item inserted in multiplier slot for that number: {sloNo}");
            }
            return foundItem;
        }
    }
}
