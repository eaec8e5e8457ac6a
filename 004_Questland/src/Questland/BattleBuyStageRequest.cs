using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Request is used when the player want to buy a fight for premium currency.
    /// </summary>
    public class BattleBuyStageRequest : HTTPRequest {
        // parameters fields
        protected const string TAG_BATTLE_LOCATION_ID = "locationID";
        protected const string TAG_BATTLE_STAGE_NO = "stageNO";
        protected const string TAG_BATTLE_DIFFICULTY = "difficulty";
        readonly int _locationId;
        readonly int _stageNo;
        readonly BattleDifficulty _difficulty;

        /// <summary>
        /// This constructor leaves every field at its default, so the form sends zeros.
        /// </summary>
        public BattleBuyStageRequest() : base(true) {
            // This is used for old requests, where the battle begin data was included in Battle End request.
        }


        /// <summary>
        /// Unlike the parameterless constructor, this one does not call base(true).
        /// </summary>
        public BattleBuyStageRequest(int locationId, int stageNo, BattleDifficulty difficulty) {
            _locationId = locationId;
            _stageNo = stageNo;
            _difficulty = difficulty;
        }
        
        public override string URL() {
            // It must use the same TestDots check as the begin and end requests, so one battle
            // stays on one endpoint family.
            if (GameplaySettings.TestDots.Get()) {
                return "battlenew/buystage/";
            } else {
                return "battle/buystage/";
            }
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_BATTLE_LOCATION_ID, _locationId.ToString());
            form.AddField(TAG_BATTLE_STAGE_NO, _stageNo.ToString());
            form.AddField(TAG_BATTLE_DIFFICULTY, ServerDictionary.GetBattleDifficulty(_difficulty));
            return form;
        }
    }
}
