/*
 * Wraps the server's answer to a device-connection code check. The raw status string is mapped to
 * a three-way status, and the remaining seconds of the code's validity are derived from a
 * timestamp. The hero's ranking data is exposed as a RankingPosition wrapper.
 */
using Tornelia.Stone.Network;
using System;

namespace Questland
{
    public class ConnectDeviceCodeValidationResponse : DataObject<ConnectDeviceCodeValidationResponseData>
    {
        /// <summary>
        /// Error also covers every status string the server sends that is not recognised.
        /// </summary>
        public enum Status
        {
            Error,
            ShowPlayer,
            Done
        }

        public ConnectDeviceCodeValidationResponse() { }

        public Status ResponseStatus
        {
            get
            {
                // Only the exact lowercase strings "done" and "show" are recognised. Any other
                // value, including null, falls to Error, and the same string is then shown to the
                // player as the error text.
                switch (StatusOrErrorMessage)
                {
                    case "done":
                        return Status.Done;

                    case "show":
                        return Status.ShowPlayer;

                    default:
                        return Status.Error;
                }
            }
        }

        /// <summary>
        /// Holds either a status keyword or a human-readable error, depending on ResponseStatus.
        /// </summary>
        public string StatusOrErrorMessage
        {
            get
            {
                return Data.StatusOrErrorMessage;
            }
        }

        public double ValidityTimestamp
        {
            get
            {
                return Data.ValidityTimestamp;
            }
        }

        /// <summary>
        /// Built from Data.RankingPositionData through DataObject.Create on every read, so callers
        /// that read it several times make several calls.
        /// </summary>
        public RankingPosition RankingPosition
        {
            get
            {
                return DataObject<RankingPositionData>.Create<RankingPosition>(Data.RankingPositionData);
            }
        }

        /// <summary>
        /// Subtracts Timer.Timestamp() from the validity timestamp, floors the result at zero, then
        /// truncates it to an int. Example: 1000.9 - 990.2 = 10.7 gives 10; 1000 - 1005 gives 0.
        /// </summary>
        public int SecondsLeft() { return (int)Math.Max(0, ValidityTimestamp - Timer.Timestamp()); }

        public override string ToString()
        {
            return "Connect Device Validation Code Respons: \r\nErrorMessage: " + StatusOrErrorMessage +
                "\r\nValidityTimestamp: " + ValidityTimestamp + "\r\nSecondsLeft: " + SecondsLeft() +
                 "\r\nRankingData is null: " + (Data.RankingPositionData == null);
        }
    }
}
