using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ConsoleInfoParser : Parser<NullRevertible, NullData>
    {
        public ConsoleInfoParser() : base()
        {
            // console info parser - gets the important information from
            // the server (like the PSC) and prints it into the console
        }

        /// <summary>
        /// The payload is printed as-is through ToString; null data or a missing console makes this
        /// a silent no-op.
        /// </summary>
        public override void ParseCustom(object data)
        {
            if (data != null && GameMaster.Console != null)
            {
                GameMaster.Console.Print(MessageType.Info, data.ToString());
            }
        }
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void NotifyFinished()
        {   
        }
    }
}
