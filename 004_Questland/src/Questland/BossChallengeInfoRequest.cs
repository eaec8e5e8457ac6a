/*
 * Asks "boss/challengegetinfo/" for boss challenge information; the class overrides only the URL,
 * not POSTParams.
 */
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Boss challenge info request.
    /// </summary>
    public class BossChallengeInfoRequest : HTTPRequest {
        public BossChallengeInfoRequest() : base(true) {
        }


        public override string URL() {
            return "boss/challengegetinfo/";
        }
    }
}
