using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Refreshes the guild boss.
    /// POST boss/refreshguildboss/
    /// Response:
    ///   OK 500
    ///   Fail
    /// </summary>
    public class BossesRefreshGuildBossRequest : HTTPRequest {
        /// <summary>
        /// It sends no fields and calls base(true).
        /// </summary>
        public BossesRefreshGuildBossRequest() : base(true) {
        }

        public override string URL() {
            return "boss/refreshguildboss/";
        }
    }
}
