/*
 * Holds a battle event milestone: item requirements keyed by template id, a reward table and a
 * claimed flag. It serves as its own IGearItemsCache by forwarding lookups to the hero's gear, and
 * the parameterless CanBeClaimed relies on that.
 */
using System.Collections.Generic;

namespace Questland
{
    public class BattleEventMilestone : IGearItemsCache
    {
        public int Inedx;
        public bool IsClaimed;
        public Dictionary<uint, int> RequiredItems;
        public Dictionary<uint, int> Rewards;

        public bool CanBeClaimed()
        {
            return this.CanBeClaimed((IGearItemsCache) this);
        }

        /// <summary>
        /// Returns true only if the milestone is not yet claimed and each required template is
        /// owned in at least the required amount; an empty requirement table gives true. Wearable
        /// items count via WearableAmount of their template, other items use the stack's Amount,
        /// and a missing item counts as 0. Example: {7: 3} with 2 owned fails the check and returns
        /// false at once.
        /// </summary>
        public bool CanBeClaimed(IGearItemsCache gearItemsCache)
        {
            if (this.IsClaimed)
                return false;
            bool allRequirementsMet = true;
            foreach (KeyValuePair<uint, int> requiredItem in this.RequiredItems)
            {
                uint key = requiredItem.Key;
                int requiredAmount = requiredItem.Value;
                int ownedAmount = 0;
                GearItem itemByTemplateId = gearItemsCache.GetItemByTemplateID(key);
                if (itemByTemplateId != null)
                    ownedAmount = itemByTemplateId.IsWearable() ? GameMaster.World.Items.WearableAmount(itemByTemplateId.TemplateID) : itemByTemplateId.Amount;
                if (ownedAmount < requiredAmount)
                {
                    allRequirementsMet = false;
                    break;
                }
            }

            return allRequirementsMet;
        }
        public GearItem GetItemByTemplateID(uint templateId)
        {
            return GameMaster.Hero.Gear.GetItemByTemplateId(templateId);
        }
    }
}
