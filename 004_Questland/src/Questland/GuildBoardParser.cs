/*
 * Stores the guild board message sent as a bare value. ParseCustom converts it to a string and
 * passes it to GameplaySettings.GuildBoard.Set, while dictionary payloads and the finish step do
 * nothing.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class GuildBoardParser : Parser<NullRevertible, NullData>
    {
        #region Parser implementation
        public override void NotifyFinished()
        {

        }
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {

        }

        public override void ParseCustom(object data)
        {
            var message = string.Empty;
            
            // A value that does not convert to a string leaves the current board message
            // unchanged.
            if (Converter.TryConvert(data, ref message))
            {
                GameplaySettings.GuildBoard.Set(message);
            }
        }
        #endregion
    }
}
