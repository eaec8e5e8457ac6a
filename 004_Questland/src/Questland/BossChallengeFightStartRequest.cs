using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Boss challenge fight start request.
    /// </summary>
    public class BossChallengeFightStartRequest : HTTPRequest {
        /// <summary>
        /// It sends no form fields; the endpoint alone starts the fight.
        /// </summary>
        public BossChallengeFightStartRequest() : base(true) {
        }


        public override string URL() {
            return "boss/challengefightstart/";
        }

    }
}
