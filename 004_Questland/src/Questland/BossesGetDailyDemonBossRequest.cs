using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Gets current daily demon boss.
    /// POST bosses/getdailydemonboss/
    /// Response:
    ///   OK 500
    ///   OK 536 (initialize update)
    ///   Fail
    /// </summary>
    public class BossesGetDailyDemonBossRequest : HTTPRequest {
        /// <summary>
        /// It takes no parameters and sends no form fields.
        /// </summary>
        public BossesGetDailyDemonBossRequest() {
        }

        public override string URL() {
            return "bosses/getdailydemonboss/";
        }
    }
}
