/*
 * Starts a winstreak fight, sending an enemy id as an int under the key hero2_id.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class PvpWinstreakFightRequest : HTTPRequest {
	private const string TAG_HERO_ENEMY_ID = "hero2_id";
	private readonly int _heroId;

	public PvpWinstreakFightRequest(int enemyID) {
		// The enemyID argument is kept in the field _heroId, which POSTParams sends as hero2_id.
		_heroId = enemyID;
	}


	public override string URL() {
		return "pvp/winstreakfight/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_HERO_ENEMY_ID, _heroId, false);
		return _params;
	}
}
}
