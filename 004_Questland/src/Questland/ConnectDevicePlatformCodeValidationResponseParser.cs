/*
 * Parses the server's answer to a device-connect code check into a revertible response object.
 * GetTargetObject creates a fresh object and remembers it. ParseData fills its data with the
 * expiry, the status text and an optional nested ranking position. NotifyFinished logs the stored
 * object and raises an event with it, so the event carries whichever instance GetTargetObject
 * created last.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ConnectDevicePlatformCodeValidationResponseParser :
            Parser<ConnectDeviceCodeValidationResponse, ConnectDeviceCodeValidationResponseData>
    {
        private const string TAG_VALIDITY_TIMESTAMP = "expire_ts";
        private const string TAG_RANKING_POSITION = "hero";
        private const string TAG_STATUS = "status";
        
        private ConnectDeviceCodeValidationResponse _revertible;
        /// <summary>
        /// Reused across responses to parse the nested hero entry.
        /// </summary>
        private readonly RankingPositionParser _rankingPositionParser = new RankingPositionParser();
        
        public ConnectDevicePlatformCodeValidationResponseParser() : base()
        {
            // nothing here
        }

        public override ConnectDeviceCodeValidationResponse GetTargetObject()
        {
            // Each call builds a new instance and replaces the previous one, so each response is
            // parsed into its own object.
            _revertible =
                    DataObject<ConnectDeviceCodeValidationResponseData>
                            .Create<ConnectDeviceCodeValidationResponse>(
                                    new ConnectDeviceCodeValidationResponseData());
            return _revertible;
        }

        protected override void ParseData(Dictionary<string, object> data,
                ConnectDeviceCodeValidationResponseData storage)
        {
            TryParseType(TAG_VALIDITY_TIMESTAMP, data,
                    ref storage.ValidityTimestamp);
            // The status field holds either a status or an error message, and both are stored in
            // the same string.
            TryParseType(TAG_STATUS, data,
                    ref storage.StatusOrErrorMessage);
            // The hero entry is optional. When ConvertToDict yields null, or the nested parser
            // does not return a RankingPosition, RankingPositionData is left unchanged.
            var rpData = ConvertToDict(TAG_RANKING_POSITION, data);
            if (rpData != null)
            {
                var rpResult = _rankingPositionParser.ParseToObject(rpData) as RankingPosition;
                if (rpResult != null)
                {
                    storage.RankingPositionData = rpResult.Data;
                }
            }
        }

        public override void NotifyFinished()
        {
            GLog.Info("Connect device platform code validation parser called notify finished.",
                    $"Received response: {_revertible}");
            
            GameMaster.Events.Rise(GameEventType.PlatformSwitchCodeValidationResponseReceived, _revertible);
        }
    }
}
