/*
 * Reads a bare number from the server as the hero's global rank position and records when it was
 * received.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;

namespace Questland
{
    public class MyHeroPowerRankingParser : Parser<NullRevertible, NullData>
    {
        public override void ParseCustom(object data)
        {
            int rank = 0;
            // If the payload can't be converted to an int, the rank and the refresh timestamp both
            // keep their old values.
            if (data.TryConvert(ref rank))
            {
                GameMaster.Hero.Data.GlobalRankPosition = rank;
                GameMaster.Hero.Data.LastGlobalRankPositionRefresh = Timer.Timestamp();
            }
        }

        public override void NotifyFinished()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }
    }
}
