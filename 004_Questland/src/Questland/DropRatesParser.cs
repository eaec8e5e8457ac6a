/*
 * Builds drop-rate tables from server data. ParseData walks a dictionary keyed by item group, and
 * for each recognised group ParseDropRatesGroup turns its quality-to-chance entries into two
 * parallel lists. ParseExtraDropRates reads a separate list of extra drops, each being either a
 * single item or a nested loot table. A nested loot table is parsed by calling this parser's own
 * ParseToObject on it.
 */
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Stone.Network;

namespace Questland
{
    public class DropRatesParser : Parser<DropRates,DropRatesData>
    {
        public DropRatesParser() : base()
        {
        }
        
        protected override void ParseData(Dictionary<string, object> data, DropRatesData storage)
        {
            // The group list is rebuilt on every parse. Keys that map to ItemGroup.None, and keys
            // whose values are not dictionaries, are skipped.
            storage.groups = new List<DropRatesGroupData>();

            foreach (var pair in data)
            {
                var group = ServerDictionary.ItemGroup(pair.Key);
                var groupValues = ConvertToDict(pair.Key, data);
                if (group != GearItem.ItemGroup.None && groupValues != null)
                {
                    ParseDropRatesGroup(group, groupValues, storage);
                }
            }
        }

        protected void ParseDropRatesGroup(GearItem.ItemGroup group, Dictionary<string,object> data, DropRatesData storage)
        {
            // qualities[i] and chances[i] describe the same entry. Both are appended in the same
            // step, so the two lists always have equal length.
            var groupRates = new DropRatesGroupData();
            groupRates.group = group;
            groupRates.qualities = new List<GearItem.ItemQuality>();
            groupRates.chances = new List<float>();
            float chance = 0.0f;
            foreach (var pair in data)
            {
                if (pair.Key == null || pair.Value == null)
                {
                    continue;
                }
                // The key is looked up in the dictionary it came from, so its value becomes the
                // chance. For example, a quality key with value 0.25 adds that quality with chance
                // 0.25. Entries whose value does not parse are skipped.
                if (!TryParseType(pair.Key,data, ref chance))
                {
                    continue;
                }

                groupRates.qualities.Add(ServerDictionary.GearItemQuality(pair.Key));
                groupRates.chances.Add(chance);
            }
            // A group with no valid entries is still added, with both lists empty.
            storage.groups.Add(groupRates);
        }

        public void ParseExtraDropRates(List<object> data, DropRatesData storage)
        {
            // Replaces any previous extra list. extraContainsLoot is only ever set to true here
            // and is never reset by this method.
            storage.extra = new List<DropRatesData.ExtraDropRate>();
            for (int i = 0, count = data.Count; i < count; i++)
            {
                if (data[i] == null)
                {
                    continue;
                }
                if (!(data[i] is Dictionary<string, object>))
                { 
                    continue; 
                }
                var dict = data[i] as Dictionary<string, object>;
                var drop = ParseExtraDrop(dict);
                // Entries whose type is missing or unknown stay at Unknown and are dropped.
                if (drop.type == DropRatesData.ExtraDropRateType.Unknown)
                {
                    continue;
                }
                // The OR keeps the flag true once any loot entry has been seen.
                storage.extraContainsLoot = storage.extraContainsLoot || drop.type == DropRatesData.ExtraDropRateType.Loot;
                storage.extra.Add(drop);
            }
        }

        private DropRatesData.ExtraDropRate ParseExtraDrop(Dictionary<string, object> data)
        {
            var entry = new DropRatesData.ExtraDropRate();
            TryParseEnum("type", data, ref entry.type, ServerDictionary.ExtraDropRateType);
            TryParseType("chance", data, ref entry.chance);
            // An Item entry takes the first element of its item list as itemId. A Loot entry
            // parses loot_chances as a full DropRates dictionary, so nested groups follow the same
            // rules as the top level.
            if (entry.type == DropRatesData.ExtraDropRateType.Item)
            {
                var itemList = ConvertToList("item", data);
                if (itemList != null)
                {
                    TryParseFromList(0, itemList, ref entry.itemId);
                }
            }
            else if (entry.type == DropRatesData.ExtraDropRateType.Loot)
            {
                var dropRatesDict = ConvertToDict("loot_chances", data);
                if (dropRatesDict != null)
                {
                    var parsedDropRates = ParseToObject(dropRatesDict) as DropRates;
                    if (parsedDropRates != null)
                    {
                        entry.dropRates = parsedDropRates.Data;
                    }
                }
            }

            // The entry is returned even when its type is Unknown, and the caller drops it.
            return entry;
        }
    }
}
