/*
 * Starts a client session at "client/init/" and schedules a repeating refresh of payment products.
 */
using System;
using System.Globalization;
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// POST client/init/
    /// Response:
    ///   OK 500ClientInitResponse
    ///   Fail
    /// </summary>
    public class ClientInitRequest : HTTPRequest {

        public ClientInitRequest() {
            AssignId(1); // Required for registering special callback (see ClientInitResponse).

            ScheduleProductsUpdate();
        }

        /// <summary>
        /// When the RefreshOffers timer fires, this sends a PaymentsGetProductsRequest and queues a
        /// job one second later that calls this method again, so the timer is armed anew. The
        /// interval is 60 times PaymentProductsRefreshMinutes; for example, 5 gives 300.
        /// </summary>
        private void ScheduleProductsUpdate() {
            Timer.AddOrUpdateTimer(TimerType.RefreshOffers, 60 * GameMaster.Flags.PaymentProductsRefreshMinutes, () => {
                GameMaster.Network.SendRequest(new PaymentsGetProductsRequest());
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1, ScheduleProductsUpdate, this));
            });
        }
        
        public override string URL() {
            return "client/init/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();

            var offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // Sends the local UTC offset in seconds, using the invariant culture so the number
            // never uses a locale's decimal comma; for example, UTC+2 gives "7200".
            form.AddField("utc_offset", offset.TotalSeconds.ToString(CultureInfo.InvariantCulture), false);

            return form;
        }
    }
}
