/*
 * Reads a device-connect code and its expiry timestamp from a server dictionary into a fresh info
 * object. On finish it logs that object and raises a platform-switch event that carries it.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ConnectDevicePlatformCodeInfoParser : Parser<NullRevertible, NullData>
    {
        private const string TAG_UNIQUE_CODE = "code";
        private const string TAG_VALIDITY_TIME = "expire_ts";

        /// <summary>
        /// Recreated on every ParseData call and holds only the latest parse until NotifyFinished.
        /// </summary>
        private ConnectDeviceCodeInfo _codeInfo;
        
        public ConnectDevicePlatformCodeInfoParser() : base()
        {
            // nothing here
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            _codeInfo = new ConnectDeviceCodeInfo();
            TryParseType(TAG_UNIQUE_CODE, data, ref _codeInfo.UniqueCode);
            TryParseType(TAG_VALIDITY_TIME, data, ref _codeInfo.ValidityTimestamp);
        }

        public override void NotifyFinished()
        {
            GLog.Info("Connect Device Platform Code info parser notify finished called",
                    $"Code info received: {_codeInfo}");
            
            GameMaster.Events.Rise(GameEventType.PlatformSwitchCodeReceived, _codeInfo);

            // Cleared after the event, so a later finish without a new parse raises the event with
            // null rather than a stale code.
            _codeInfo = null;
        }
    }
}
