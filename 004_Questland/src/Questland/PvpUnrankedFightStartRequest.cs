/*
 * Starts an unranked fight by posting the enemy id as text under the key hero2_id.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PvpUnrankedFightStartRequest : HTTPRequest {
		private const string TAG_ENEMY_ID = "hero2_id";
		private readonly int _enemyID;

		/// <summary>
		/// The constructor parameter named heroId is stored as _enemyID, so the value passed here
		/// is the one sent as hero2_id.
		/// </summary>
		public PvpUnrankedFightStartRequest(int heroId) : base(true) {
			_enemyID = heroId;
		}

		public override string URL() {
			return "pvp/unrankedfightstart/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_ENEMY_ID, _enemyID.ToString());
			return _params;
		}
	}
}
