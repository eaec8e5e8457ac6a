/*
 * Reads challenge crafting tabs from positional server lists into the world's tab container.
 * Dictionary input is ignored, and finishing raises no event.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
     public class ChallengeCraftTabsParser : Parser<ChallengeCraftTab, ChallengeCraftTabData>
        {
            protected override MultiDataContainer<ChallengeCraftTab, ChallengeCraftTabData> GetMultipleContainer()
            {
                return GameMaster.World.ChallengeCrafts.Tabs;
            }

            /// <summary>
            /// The row layout is [id, name, graphicId, sortId]. A short row leaves the trailing
            /// fields unchanged.
            /// </summary>
            protected override void ParseData(List<object> data, ChallengeCraftTabData storage)
            {
                TryParseFromList(0, data, ref storage.ID);
                TryParseFromList(1, data, ref storage.Name);
                TryParseFromList(2, data, ref storage.GraphicID);
                TryParseFromList(3, data, ref storage.SortID);
                
            }

            protected override void ParseData(Dictionary<string, object> data, ChallengeCraftTabData storage)
            {
                
            }

            public override void NotifyFinished()
            {
                
            }
        }
}
