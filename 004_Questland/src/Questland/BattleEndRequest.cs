/*
 * Reports a finished battle to the server. The constructor stores location, stage, mode, result,
 * difficulty and the optional log, turn count and stars, and sets WaitForServerResponse.
 * POSTParams maps the enum values to their server strings through ServerDictionary before adding
 * them.
 */
using System;
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// POST battle/battleend/
    ///   - locaitonID
    ///   - stageNO
    ///   - mode
    ///   - battlelog (id:pl1 or pl2 or both,size,stun,dmg,atk0,atk1,buff,hpleft)
    ///   
    /// Response:
    ///   OK 519
    ///     - battleresult
    ///     - history
    /// </summary>
    public class BattleEndRequest : HTTPRequest {
        // parameters fields
        private const string TAG_BATTLE_LOCATION_ID = "locationID";
        private const string TAG_BATTLE_STAGE_NO = "stageNO";
        private const string TAG_BATTLE_MODE = "mode";
        private const string TAG_BATTLE_RESULT = "battleResult";
        private const string TAG_BATTLE_DIFFICULTY = "difficulty";
        private const string TAG_BATTLE_BATTLELOG = "battleLog";
        private const string TAG_BATTLE_TURNS_DONE = "turnsDone";
        private const string TAG_BATTLE_STARS = "stars";

        readonly int _stageNo, _locationId, _turnsDone, _stars;
        readonly BattleMode _mode;
        readonly BattleResult _battleResult;
        readonly String _playerLog;
        readonly BattleDifficulty _difficulty;

        /// <summary>
        /// The optional arguments default to an empty log, zero turns and zero stars. POSTParams
        /// treats the empty log and zero stars as "leave out", but it still sends zero turns.
        /// </summary>
        public BattleEndRequest(int locationId, int stageNo, BattleMode mode, BattleResult battleResult, 
                                BattleDifficulty difficulty, String playerLog = "", int turnsDone = 0, int stars = 0)
                : base(true) {
            this.WaitForServerResponse = true;
            this._locationId = locationId;
            this._stageNo = stageNo;
            this._mode = mode;
            this._battleResult = battleResult;
            this._difficulty = difficulty;
            this._playerLog = playerLog;
            this._turnsDone = turnsDone;
            this._stars = stars;
        }

        public override string URL() {
            // The flag is read on every call, so changing it between requests switches the
            // endpoint between the "battlenew" and "battle" paths.
            if (GameplaySettings.TestDots.Get()) {
                return "battlenew/battleend/";
            }
            return "battle/battleend/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();

            form.AddField(TAG_BATTLE_LOCATION_ID, this._locationId.ToString());
            form.AddField(TAG_BATTLE_STAGE_NO, this._stageNo.ToString());
            form.AddField(TAG_BATTLE_MODE, ServerDictionary.GetBattleMode(this._mode));
            form.AddField(TAG_BATTLE_RESULT, ServerDictionary.GetBattleResult(this._battleResult));
            form.AddField(TAG_BATTLE_DIFFICULTY, ServerDictionary.GetBattleDifficulty(this._difficulty));

            // A null or empty log, including the default "", adds no battleLog field.
            if (!string.IsNullOrEmpty(_playerLog)) {
                form.AddField(TAG_BATTLE_BATTLELOG, this._playerLog, false); // Is not wrapped into string
            }

            // turnsDone is always sent, so the default of 0 goes to the server as 0.
            form.AddField(TAG_BATTLE_TURNS_DONE, this._turnsDone);

            // Stars are sent only when positive. For example, stars = 3 sends 3, while stars = 0
            // or a negative value omits the field.
            if (_stars > 0) {
                form.AddField(TAG_BATTLE_STARS, _stars);
            }

            return form;
        }

    }
}
