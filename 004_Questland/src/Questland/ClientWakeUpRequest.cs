/*
 * Posts to "client/wakeup/" with no fields of its own; the constructor turns on
 * WaitForServerResponse.
 */
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// POST client/wakeup/
    /// Response:
    ///   OK 505
    ///   Fail
    /// </summary>
    public class ClientWakeUpRequest : HTTPRequest {
        public ClientWakeUpRequest() {
            WaitForServerResponse = true;
        }

        public override string URL() {
            return "client/wakeup/";
        }
    }
}
