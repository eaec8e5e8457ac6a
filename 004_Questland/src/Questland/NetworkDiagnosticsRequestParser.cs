/*
 * Takes a basic network diagnostics snapshot when the server sends a flag asking for one.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;

namespace Questland
{
    public class NetworkDiagnosticsRequestParser : Parser<NullRevertible, NullData>
    {
        public override void NotifyFinished()
        {
        }
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }
        public override void ParseCustom(object data)
        {
            bool hasToSend = false;
            // Only a payload that converts to true starts the snapshot, and the callback passed to
            // it is empty.
            if (data.TryConvert(ref hasToSend) && hasToSend)
            {
                QLNetworkDiagnostics.Instance.PerformBasicSnapshot(() => { }, true);
            }
        }
    }
}
