/*
 * Reuses the moves-and-result body of PvpUnrankedFightEndRequest but posts it to
 * "boss/challengefightend/", with WaitForServerResponse turned on.
 */
using Tornelia.Questland.Battle;


namespace Questland {

    /// <summary>
    /// Boss challenge fight end request.
    /// </summary>
    public class BossChallengeFightEndRequest : PvpUnrankedFightEndRequest {
        public BossChallengeFightEndRequest(string moves, BattleResultType result) : base(moves, result) {
            WaitForServerResponse = true;
        }


        public override string URL() {
            return "boss/challengefightend/";
        }

    }
}
