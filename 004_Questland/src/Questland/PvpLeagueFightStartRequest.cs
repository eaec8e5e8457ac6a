/*
 * Starts a league fight against a chosen place, sending the place number as text under the key
 * league_place.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PvpLeagueFightStartRequest : HTTPRequest {
		private const string TAG_PLACE = "league_place";
		private readonly int _place;

		public PvpLeagueFightStartRequest(int place) : base(true) {
			_place = place;
		}

		public override string URL() {
			return "pvp/leaguefightstart/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_PLACE, _place.ToString());
			return _params;
		}
	}
}
