/*
 * Accepts ping replies and discards them: structured data, raw payloads and the end-of-parse
 * notice are all ignored.
 */
using Tornelia.Stone.Network;
using System.Collections.Generic;

namespace Questland
{
    public class PingParser : Parser<NullRevertible, NullData>
    {
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void ParseCustom(object data)
        {
        }

        public override void NotifyFinished()
        {
        }
    }
}
