using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Request is used to send information about the fight start.
    /// </summary>
    public class BattleBeginRequest : HTTPRequest {
        // parameters fields
        protected const string TAG_BATTLE_LOCATION_ID = "locationID";
        protected const string TAG_BATTLE_STAGE_NO = "stageNO";
        protected const string TAG_BATTLE_MODE = "mode";
        protected const string TAG_BATTLE_DIFFICULTY = "difficulty";
        readonly int _locationId;
        readonly int _stageNo;
        readonly BattleMode _mode;
        readonly BattleDifficulty _difficulty;

        /// <summary>
        /// This constructor only calls base(true) and leaves every field at zero, so its form sends
        /// location 0 and stage 0.
        /// </summary>
        public BattleBeginRequest() : base(true) {
            // This is used for old requests, where the battle begin data was included in Battle End request.
        }


        /// <summary>
        /// This constructor does not call base(true), so it uses the base default.
        /// </summary>
        public BattleBeginRequest(int locationId, int stageNo, BattleMode mode, BattleDifficulty difficulty) {
            _locationId = locationId;
            _stageNo = stageNo;
            _mode = mode;
            _difficulty = difficulty;

            // Save data on battle begin.
            var location = GameMaster.World.BattleLocations.GetLocationById(locationId);
            GameMaster.World.BattleLocations.SaveHistoryData(difficulty, location.Type, stageNo);
        }
        
        public override string URL() {
            // The TestDots setting sends the same form to a separate battlenew endpoint.
            if (GameplaySettings.TestDots.Get()) {
                return "battlenew/battlebegin/";
            }
            return "battle/battlebegin/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_BATTLE_LOCATION_ID, _locationId.ToString());
            form.AddField(TAG_BATTLE_STAGE_NO, _stageNo.ToString());
            form.AddField(TAG_BATTLE_MODE, ServerDictionary.GetBattleMode(_mode));
            form.AddField(TAG_BATTLE_DIFFICULTY, ServerDictionary.GetBattleDifficulty(_difficulty));
            return form;
        }
    }
}
