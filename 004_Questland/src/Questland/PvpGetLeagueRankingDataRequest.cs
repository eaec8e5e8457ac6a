/*
 * Fetches league ranking data by posting the league number under league and the index under
 * league_idx as text. It uses the same keys as the places request but a different base constructor
 * argument.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PvpGetLeagueRankingDataRequest : HTTPRequest {
		private const string TAG_NUMBER = "league";
		private const string TAG_INDEX = "league_idx";
		private readonly int _number;
		private readonly int _index;

		public PvpGetLeagueRankingDataRequest(int number, int index) : base(true) {
			_number = number;
			_index = index;
		}

		public override string URL() {
			return "pvp/getleaguerankingdata/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			// The two-argument AddField overload is used here; PvpGetLeaguePlacesRequest passes an
			// explicit false instead.
			_params.AddField(TAG_NUMBER, _number.ToString());
			_params.AddField(TAG_INDEX, _index.ToString());
			return _params;
		}
	}
}
