using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Gets current raid bosses according to the location where player is.
    /// POST bosses/getraidbosses/
    /// Response:
    ///   OK 500 with raid boss definition
    ///   OK 536 (initialize update)
    ///   Fail
    /// </summary>
    public class BossesGetRaidBossesRequest : HTTPRequest {
        /// <summary>
        /// It sends no location field, so the request carries nothing but the endpoint.
        /// </summary>
        public BossesGetRaidBossesRequest() {
        }

        public override string URL() {
            return "bosses/getraidbosses/";
        }
    }
}
