/*
 * Describes one milestone tier of a mini event from entity data, rebuilding its required and
 * reward items from the entity's "require" and "reward" children on every read. A tier can be
 * claimed when the hero has not yet claimed its index and the hero's event score reaches the count
 * of every requirement with a nonzero item id.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
    public class MiniEventMilestoneTier : InfoEntityData
    {
        private int _index;

        public MiniEventMilestoneTier(InterEntity entity, int index, MiniEvent miniEvent)
            : base(entity)
        {
            _index = index;
        }

        public List<Item> RequireItems =>
            Entity.GetChildren(entity => new Item(entity), "require");

        public List<Item> Rewards =>
            Entity.GetChildren(entity => new Item(entity), "reward");

        public int Index => _index;

        public bool CanBeClaimed(HeroMiniEvent heroMiniEvent)
        {
            if (heroMiniEvent == null || IsClaimed(heroMiniEvent))
            {
                return false;
            }

            bool can = true;
            List<MiniEventMilestoneTier.Item> requiredItems = RequireItems;
            for (int i = 0; i < requiredItems.Count; i++)
            {
                if (requiredItems[i].ItemId == 0)
                {
                    continue;
                }
                // Each requirement's count acts as a score threshold: with a score of 150 and
                // counts of 100 and 200, the second fails and the result is false; an empty list
                // yields true.
                can = can && !(heroMiniEvent.Score < requiredItems[i].Count);
            }
            
            return can;
        }

        public bool IsClaimed(HeroMiniEvent heroMiniEvent)
        {
            if (heroMiniEvent == null)
            {
                return false;
            }

            return heroMiniEvent.IsMilestoneClaimed(Index);
        }

        public class Item : InfoEntityData
        {
            public Item(InterEntity entity) : base(entity)
            {
            }

            public uint ItemId => Entity.Value<uint>(0);

            public int Count => Entity.Value<int>(1);
        }
    }
}
