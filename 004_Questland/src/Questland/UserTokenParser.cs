/*
 * Handles the reply that issues a device identity. When both code and token are non-empty, the
 * token is saved to settings and the code becomes Device.ID. Once parsing finishes, it marks the
 * hero as created and shows the loading screen.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class UserTokenParser : Parser<NullRevertible,NullData>
    {
        private const string TAG_DEVICE_ID = "code";
        private const string TAG_TOKEN = "token";

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            string deviceID = null;
            string token = null;
            TryParseType(TAG_DEVICE_ID, data, ref deviceID);
            TryParseType(TAG_TOKEN, data, ref token);
            // If either value is missing, neither is stored, so the token and device id are always
            // set together.
            if (!string.IsNullOrEmpty(deviceID) && !string.IsNullOrEmpty(token))
            {
                GameplaySettings.DeviceToken.Set(token);
                Device.ID = deviceID;
            }
        }

        public override void NotifyFinished()
        {
            // Runs even when no token was stored.
            GameplaySettings.HeroCreated.Set(true);
            GameMaster.Switcher.ShowLoadingScreen();
        }
    }
}
