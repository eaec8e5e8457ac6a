/*
 * Starts a boss fight by posting the boss ID to "bosses/fightstart/". The constructor only stores
 * the ID, and POSTParams writes it as the single boss_id field.
 */
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// POST bosses/fightstart/
    ///   - boss_id
    /// Response:
    ///   OK 514
    ///   Fail 
    /// </summary>
    public class BossesFightStartRequest : HTTPRequest {
        // parameters fields
        protected const string TAG_BOSS_ID = "boss_id";
        readonly uint _bossId;

        public BossesFightStartRequest(uint bossId) {
            this._bossId = bossId;
        }

        public override string URL() {
            return "bosses/fightstart/";
        }
        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            // This passes false to AddField, as the fight end and respawn requests also do for
            // boss_id.
            form.AddField(TAG_BOSS_ID, this._bossId.ToString(), false);

            return form;
        }
    }
}
