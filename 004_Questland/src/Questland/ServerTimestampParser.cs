/*
 * Takes a bare server timestamp value and passes it to ServerTimestamp.Update; the dictionary path
 * and the finish hook do nothing.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class ServerTimestampParser : Parser<NullRevertible, NullData>
    {
        public override void NotifyFinished()
        {
            
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void ParseCustom(object data)
        {
            long serverTimestamp = 0;
            // A value that does not convert to a long is ignored, and Update is not called.
            if (Converter.TryConvert(data, ref serverTimestamp))
            {
                ServerTimestamp.Update(serverTimestamp);
            }
        }
    }
}
