/*
 * Tells "bosses/fightend/" that a boss fight ended, sending the boss ID and the remaining hit
 * points as form fields.
 */
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// POST bosses/fightend/
    ///   - boss_id
    ///   - hp_left
    /// Response:
    ///   OK 513
    ///   Fail
    /// </summary>
    public class BossesFightEndRequest : HTTPRequest {
        // parameters fields
        protected const string TAG_BOSS_ID = "boss_id";
        protected const string TAG_BOSS_HP_LEFT = "hp_left";

        readonly uint _bossId;
        readonly int _hpLeft;

        /// <summary>
        /// hpLeft defaults to 0 when the caller leaves it out, and that 0 is still sent as hp_left.
        /// </summary>
        public BossesFightEndRequest(uint id, int hpLeft = 0) {
            this._bossId = id;
            this._hpLeft = hpLeft;
        }

        public override string URL() {
            return "bosses/fightend/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            // The ID is unsigned, so its string never carries a minus sign.
            form.AddField(TAG_BOSS_ID, this._bossId.ToString(), false);
            form.AddField(TAG_BOSS_HP_LEFT, this._hpLeft.ToString(), false);

            return form;
        }
    }
}
