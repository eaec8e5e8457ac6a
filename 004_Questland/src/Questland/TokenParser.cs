/*
 * Handles a response whose payload is a bare value rather than a dictionary. If it converts to a
 * string, it is saved as the device token setting.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class TokenParser : Parser<NullRevertible, NullData>
    {
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {

        }

        public override void ParseCustom(object data)
        {
            // Nothing is saved when conversion fails, so the previously stored token stays.
            string tokenData = string.Empty;
            if (Converter.TryConvert(data, ref tokenData))
            {
                GameplaySettings.DeviceToken.Set(tokenData);
            }
        }

        public override void NotifyFinished()
        {
        }
    }
}
