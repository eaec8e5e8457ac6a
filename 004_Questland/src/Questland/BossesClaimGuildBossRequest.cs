using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Server returns random item.
    /// POST boss/claimguildboss/
    /// Response:
    ///   OK 500
    ///   Fail
    /// </summary>
    public class BossesClaimGuildBossRequest : HTTPRequest {
        /// <summary>
        /// The claim is sent with WaitForServerResponse set, and the request carries no form
        /// fields.
        /// </summary>
        public BossesClaimGuildBossRequest() : base(true) {
            WaitForServerResponse = true;
        }

        public override string URL() {
            return "boss/claimguildboss/";
        }
    }
}
