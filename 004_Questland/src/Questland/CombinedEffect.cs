/*
 * Wraps one combined-effect entry from an item template and exposes its name, stat type,
 * percentage value and the item templates it needs. RequiredItems and GetRequiredItemsTemplateIDs
 * walk the same RequiredItemTemplates list and skip zero ids. FirstItemRequiredSlot reads the slot
 * of the list's first template through the world's template table.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class CombinedEffect : DataObject<ItemTemplateData.CombinedEffectData>
    {
        /// <summary>
        /// Public flag set from outside; nothing in this class reads or writes it.
        /// </summary>
        public bool IsActive;

        public string Name
        {
            get { return Data.Name; }
        }

        public GearItem.StatType Type
        {
            get { return Data.EffectType; }
        }

        public float Value
        {
            get { return Data.ValuePct; }
        }

        public List<GearItem> RequiredItems
        {
            get
            {
                // Calls GearItem.CreateItem with a count of 1 for each nonzero template, so every
                // read builds a new list.
                var items = new List<GearItem>();
                for (var i = 0; i < Data.RequiredItemTemplates.Count; i++)
                {
                    uint templateId = Data.RequiredItemTemplates[i];
                    // templateId is a uint, so this only matches 0.
                    if (templateId <= 0)
                    {
                        continue;
                    }
                    items.Add(GearItem.CreateItem(templateId, 1));
                }
                return items;
            }
        }

        public GearItem.EquipSlot FirstItemRequiredSlot
        {
            get
            {
                // An empty requirement list yields Unknown instead of indexing into it.
                if (Data.RequiredItemTemplates.Count <= 0)
                {
                    return GearItem.EquipSlot.Unknown;
                }
                uint templateId = Data.RequiredItemTemplates[0];
                ItemTemplateData template = GameMaster.World.ItemTemplates.GetTemplateData(templateId);
                return template.Slot;
            }
        }

        public List<uint> GetRequiredItemsTemplateIDs()
        {
            var ids = new List<uint>();
            for (var i = 0; i < Data.RequiredItemTemplates.Count; i++)
            {
                uint templateId = Data.RequiredItemTemplates[i];
                if (templateId <= 0)
                {
                    continue;
                }
                ids.Add(templateId);
            }
            return ids;
        }
    }
}
