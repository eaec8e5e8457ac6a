/*
 * Stores the server's player id in gameplay settings from a raw payload.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;

namespace Questland
{
    public class PlayerIDParser : Parser<NullRevertible, NullData>
    {
        #region implemented abstract members of Parser

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void ParseCustom(object data)
        {
            string playerID = string.Empty;
            // A payload that can't be converted to a string resets the stored id to empty instead
            // of keeping an old one.
            if (data.TryConvert(ref playerID))
            {
                GameplaySettings.ServerPlayerID.Set(playerID);
            }
            else
            {
                GameplaySettings.ServerPlayerID.Set(string.Empty);
            }
        }

        public override void NotifyFinished()
        {
        }

        #endregion
    }
}
