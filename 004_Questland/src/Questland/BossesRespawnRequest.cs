/*
 * Asks "bosses/respawn/" to respawn a boss, sending the unsigned boss ID from the constructor as
 * the only form field, boss_id.
 */
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// POST bosses/respawn/
    ///   - boss_id
    /// Response:
    ///   OK 515 (REDUNDANT)
    ///   Fail
    /// </summary>
    public class BossesRespawnRequest : HTTPRequest {

        // parameters fields
        protected const string TAG_BOSS_ID = "boss_id";
        readonly uint _bossId;

        public BossesRespawnRequest(uint id) {
            this._bossId = id;
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            // Uses the same key and the same AddField form as the boss fight start and end
            // requests.
            form.AddField(TAG_BOSS_ID, this._bossId.ToString(), false);

            return form;
        }
        
        public override string URL() {
            return "bosses/respawn/";
        }
    }
}
