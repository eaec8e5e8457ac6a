/*
 * Reads barter shop component entries, each sent as a positional list, into the world's
 * BarterShopComponents container. Dictionary input is ignored, and nothing is raised when parsing
 * finishes.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class BarterShopComponentsParser : Parser<BarterShopComponent, BarterShopComponentData>
    {
        public override void NotifyFinished()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, BarterShopComponentData storage)
        {
        }

        protected override void ParseData(List<object> data, BarterShopComponentData storage)
        {
            // A list shorter than three elements is skipped whole; for example, [5, 2] leaves ID,
            // Uses and DailyUses unchanged.
            if (data.Count < 3)
                return;

            TryParseFromList(0, data, ref storage.ID);
            TryParseFromList(1, data, ref storage.Uses);
            TryParseFromList(2, data, ref storage.DailyUses);
        }

        protected override MultiDataContainer<BarterShopComponent, BarterShopComponentData> GetMultipleContainer()
        {
            return GameMaster.World.BarterShopComponents;
        }
    }
}
