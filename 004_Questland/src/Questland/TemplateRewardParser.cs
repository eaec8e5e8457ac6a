/*
 * Turns reward entries sent as positional lists into ItemData. ParseItem runs one list through
 * ParseToObject. When the NewRewardSystemWithIDs flag is on, it prefers an item the player already
 * holds, looked up by id; otherwise it falls back to the parsed template data. ParseMultipleItems
 * applies this to a whole list. The dictionary overload and NotifyFinished are empty, so only the
 * list form carries data.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using System;

namespace Questland
{
    public class TemplateRewardParser : Parser<GearItem, ItemData>
    {
        public override void NotifyFinished()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, ItemData storage)
        {
        }

        protected override void ParseData(List<object> data, ItemData storage)
        {
            // Positions are fixed: 0 is the template id, 1 the amount, 2 the item id.
            TryParseFromList(0, data, ref storage.TemplateID);
            TryParseFromList(1, data, ref storage.Amount);
            TryParseFromList(2, data, ref storage.Id);
        }

        public List<ItemData> ParseMultipleItems(List<object> multiData, bool expectProperData = true)
        {
            var result = new List<ItemData>();
            if (multiData == null)
            {
                return result;
            }
            
            for (int i = 0; i < multiData.Count; i++)
            {
                // With expectProperData false, a non-list entry becomes an empty ItemData so the
                // result keeps one slot per input. With it true, the entry is passed on as null
                // and ParseItem returns null for it.
                if (!(multiData[i] is List<object>) && !expectProperData)
                {
                    result.Add(new ItemData());
                    continue;
                }
                
                // May add null when the entry is not a list, or when it has neither a held item
                // nor a positive template id.
                result.Add(ParseItem(multiData[i] as List<object>));
            }
            return result;
        }

        public ItemData ParseItem(List<object> data)
        {
            ItemData itemData = null;
            if (data != null)
            {
                var templateItem = ParseToObject(data) as GearItem;
                if (templateItem != null)
                {
                    if (templateItem.Data.Id > 0 && GameMaster.Flags.NewRewardSystemWithIDs)
                    {
                        var heldItem = GameMaster.World.Items.GetItem(templateItem.Data.Id);
                        itemData = heldItem == null ? null : heldItem.Data;
                    }

                    // Example: item id 55 is not found in world items and the template is 300, so
                    // the template data is returned. With id 0 and template 0 the result is null.
                    if (itemData == null && templateItem.Data.TemplateID > 0)
                    {
                        itemData = templateItem.Data;
                    }
                }
            }
            return itemData;
        }
    }
}
