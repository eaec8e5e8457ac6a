/*
 * Fills a TalentsLootData record from a server dictionary: scalar settings come first, then the
 * threshold list, which is rebuilt on every parse. Each threshold arrives as a positional array
 * whose eight slots map in order onto its fields. The finished list is sorted by threshold number.
 * NotifyFinished is empty, so this parser raises no event when it completes.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class TalentsLootParser : Parser<TalentsLoot, TalentsLootData>
    {
        protected override void ParseData(Dictionary<string, object> data, TalentsLootData storage)
        {
            TryParseType("promo_tpl_id", data, ref storage.PromoTemplateId);
            TryParseType("draws_min", data, ref storage.DrawsMin);
            TryParseType("draws_max", data, ref storage.DrawsMax);
            TryParseType("small_graphic_id", data, ref storage.SmallGraphicID);
            // These two flags arrive as integers, and the helper turns them into booleans.
            TryParseBoolFromInt("is_event", data, ref storage.IsEvent);
            TryParseBoolFromInt("is_limited", data, ref storage.IsLimited);
            TryParseType("prior", data, ref storage.PreviewPriority);
            TryParseType("title", data, ref storage.Title);
            TryParseType("megamul", data, ref storage.MegaDrawMultiplier);

            // The list is cleared before the null check. A reply without thresholds therefore
            // leaves the list empty rather than keeping entries from an earlier parse.
            storage.Thresholds.Clear();

            var list = ConvertToList("thresholds", data);

            if (list == null)
                return;

            for (var i = 0; i < list.Count; i++)
            {
                // Slot positions fix the meaning: index 0 is the number, 1 the required buy count,
                // 2 the price, and so on up to 7, the mega draw chance.
                var thresholdValues = Converter.ConvertToObject<List<object>>(list[i]);

                var threshold = new TalentsLootData.Threshold();

                TryParseFromList(0, thresholdValues, ref threshold.Number);
                TryParseFromList(1, thresholdValues, ref threshold.RequiredBuyCount);
                TryParseFromList(2, thresholdValues, ref threshold.Price);
                TryParseFromList(3, thresholdValues, ref threshold.MinNormalDrawCount);
                TryParseFromList(4, thresholdValues, ref threshold.MaxNormalDrawCount);
                TryParseFromList(5, thresholdValues, ref threshold.MinPropDrawCount);
                TryParseFromList(6, thresholdValues, ref threshold.MaxPropDrawCount);
                TryParseFromList(7, thresholdValues, ref threshold.MegaDrawChance);

                // Entries whose required buy count is above ten million are left out of the list.
                if (threshold.RequiredBuyCount > 10000000)
                    continue;

                storage.Thresholds.Add(threshold);
            }

            // Sorts in ascending order by Number, so thresholds numbered 3, 1, 2 end up as 1, 2,
            // 3.
            storage.Thresholds.Sort(
                (TalentsLootData.Threshold t1, TalentsLootData.Threshold t2) => t1.Number.CompareTo(t2.Number));
        }

        public override void NotifyFinished()
        {
        }
    }
}
