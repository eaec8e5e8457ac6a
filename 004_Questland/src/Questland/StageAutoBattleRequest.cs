/*
 * Auto-battle request for a stage: sends the location, the stage number and the server's name for
 * the difficulty, to one of two endpoints picked by the TestDots setting.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class StageAutoBattleRequest : HTTPRequest
	{
		protected const string TAG_BATTLE_LOCATION_ID = "locationID";
		protected const string TAG_BATTLE_STAGE_NO = "stageNO";
		protected const string TAG_BATTLE_MODE = "mode";
		protected const string TAG_BATTLE_DIFFICULTY = "difficulty";

		private readonly int _locationId;
		private readonly int _stageNo;
		private readonly BattleMode _mode;
		private readonly BattleDifficulty _difficulty;

		public StageAutoBattleRequest(int locationId, int stageNo, BattleDifficulty difficulty) : base(true)
		{
			_locationId = locationId;
			_stageNo = stageNo;
			_difficulty = difficulty;
			// Sets WaitForServerResponse after the base constructor has run.
			WaitForServerResponse = true;
		}

		public override string URL()
		{
			// The setting is read on each URL() call, so changing it between calls switches
			// between battlenew/ and battle/.
			return GameplaySettings.TestDots.Get() ? "battlenew/stageautobattle/" : "battle/stageautobattle/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField(TAG_BATTLE_LOCATION_ID, _locationId.ToString(), true);
			form.AddField(TAG_BATTLE_STAGE_NO, _stageNo.ToString(), true);
			// The enum is translated by ServerDictionary.GetBattleDifficulty rather than sent as
			// its numeric value.
			form.AddField(TAG_BATTLE_DIFFICULTY, ServerDictionary.GetBattleDifficulty(_difficulty), true);
			return form;
		}
	}
}
