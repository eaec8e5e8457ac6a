using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// The player enters the boss raid location.
    /// Response:
    /// OK 536
    /// </summary>
    public class BossesRefreshEventBossesRequest : HTTPRequest {
        /// <summary>
        /// It sends no form fields and calls base(true).
        /// </summary>
        public BossesRefreshEventBossesRequest() : base(true) {
        }

        public override string URL() {
            return "boss/refreshbattleeventbosses/";
        }
    }
}
