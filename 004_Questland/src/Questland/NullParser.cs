/*
 * Parser for the Null types that does nothing with its input, because both ParseData and
 * NotifyFinished are empty.
 */
using System.Collections.Generic;

namespace Questland
{
    public class NullParser : Tornelia.Stone.Network.Parser<Tornelia.Stone.Network.NullRevertible, Tornelia.Stone.Network.NullData>
    {
        protected override void ParseData(Dictionary<string, object> data, Tornelia.Stone.Network.NullData storage)
        {
        }

        public override void NotifyFinished()
        {
        }
    }
}
