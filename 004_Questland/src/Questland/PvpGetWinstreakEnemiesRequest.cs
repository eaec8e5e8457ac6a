/*
 * Fetches winstreak enemies, sending a premium flag under the key buy_rnd.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class PvpGetWinstreakEnemiesRequest : HTTPRequest {
	private const string TAG_FOR_PREMIUM = "buy_rnd";
	private readonly int _forPremium;

	public PvpGetWinstreakEnemiesRequest(bool forPremium = false) {
		// The flag is stored as 1 or 0 and passed to AddField as an int, so the default
		// constructor sends buy_rnd=0.
		_forPremium = forPremium ? 1 : 0;
	}

	public override string URL() {
		return "pvp/getwinstreakenemies/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_FOR_PREMIUM, _forPremium, false);
		return _params;
	}
}
}
