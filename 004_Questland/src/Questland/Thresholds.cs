/*
 * Parses threshold values from a string-keyed dictionary into ThresholdsData. Chance, limit and
 * cost are read from their tags, and the nested loot_chances dictionary is handed to a
 * DropRatesParser to produce the drop rates.
 */
using Tornelia.Stone.Network;
using JetBrains.Annotations;

namespace Questland {
    public class Thresholds : DataObject<ThresholdsData> {
    }

    [System.Serializable]
    public class ThresholdsData {
        public int Chance;
        public int Limit;
        /// <summary>
        /// ThresholdsDataParser does not fill this field.
        /// </summary>
        public int CurrentThresholdLimit;
        public int Cost;
        [CanBeNull] public DropRatesData DropRates;
    }
    
    public class ThresholdsDataParser : Parser<Thresholds, ThresholdsData> {
        private const string TAG_CHANCE = "chance";
        private const string TAG_LIMIT = "limit";
        private const string TAG_COST = "cost";
        private const string TAG_LOOT_CHANCES = "loot_chances";

        private readonly DropRatesParser _dropRatesParser = new DropRatesParser();
        
        protected override void ParseData(System.Collections.Generic.Dictionary<string, object> data, ThresholdsData storage) {
            TryParseType(TAG_CHANCE, data, ref storage.Chance);
            TryParseType(TAG_LIMIT, data, ref storage.Limit);
            TryParseType(TAG_COST, data, ref storage.Cost);

            ParseLootChances(data, storage);
        }

        private void ParseLootChances([NotNull] System.Collections.Generic.Dictionary<string, object> data, [NotNull] ThresholdsData storage) {
            var lootChancesData = ConvertToDict(TAG_LOOT_CHANCES, data);
            // DropRates stays null when loot_chances is absent or when parsing it does not yield a
            // DropRates object.
            if (lootChancesData != null) {
                var dropRates = _dropRatesParser.ParseToObject(lootChancesData) as DropRates;
                if (dropRates != null) {
                    storage.DropRates = dropRates.Data;
                }
            }
        }
    }
}
