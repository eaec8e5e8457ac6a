using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    /// <summary>
    /// Parses a talent loot offer and its purchase thresholds.
    /// </summary>
    public class TalentsLootParser : Parser<TalentsLoot, TalentsLootData>
    {
        protected override void ParseData(Dictionary<string, object> data, TalentsLootData storage)
        {
            TryParseType("promo_tpl_id", data, ref storage.PromoTemplateId);
            TryParseType("draws_min", data, ref storage.DrawsMin);
            TryParseType("draws_max", data, ref storage.DrawsMax);
            TryParseType("small_graphic_id", data, ref storage.SmallGraphicID);
            TryParseBoolFromInt("is_event", data, ref storage.IsEvent);
            TryParseBoolFromInt("is_limited", data, ref storage.IsLimited);
            TryParseType("prior", data, ref storage.PreviewPriority);
            TryParseType("title", data, ref storage.Title);
            TryParseType("megamul", data, ref storage.MegaDrawMultiplier);

            // Cleared first so a repeated parse does not append to old thresholds; a missing list
            // leaves it empty.
            storage.Thresholds.Clear();

            var list = ConvertToList("thresholds", data);

            if (list == null)
                return;

            for (var i = 0; i < list.Count; i++)
            {
                var item = Converter.ConvertToObject<List<object>>(list[i]);

                var temp = new TalentsLootData.Threshold();

                // Each threshold is a positional list; fields come by index 0 to 7 in this order.
                TryParseFromList(0, item, ref temp.Number);
                TryParseFromList(1, item, ref temp.RequiredBuyCount);
                TryParseFromList(2, item, ref temp.Price);
                TryParseFromList(3, item, ref temp.MinNormalDrawCount);
                TryParseFromList(4, item, ref temp.MaxNormalDrawCount);
                TryParseFromList(5, item, ref temp.MinPropDrawCount);
                TryParseFromList(6, item, ref temp.MaxPropDrawCount);
                TryParseFromList(7, item, ref temp.MegaDrawChance);

                // Thresholds needing more than ten million purchases are dropped.
                if (temp.RequiredBuyCount > 10000000)
                    continue;

                storage.Thresholds.Add(temp);
            }

            // Sorted by Number so thresholds are in order whatever order the server sent.
            storage.Thresholds.Sort(
                (TalentsLootData.Threshold t1, TalentsLootData.Threshold t2) => t1.Number.CompareTo(t2.Number));
        }

        public override void NotifyFinished()
        {
        }
    }
}
