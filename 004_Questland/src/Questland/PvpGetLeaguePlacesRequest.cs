/*
 * Asks the pvp/getleagueplaces endpoint for league places. It sends a league number under the key
 * league and an index under league_idx, both as text.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class PvpGetLeaguePlacesRequest : HTTPRequest {
	private const string TAG_NUMBER = "league";
	private const string TAG_INDEX = "league_idx";
	private readonly int _number;
	private readonly int _index;

	public PvpGetLeaguePlacesRequest(int number, int index) : base() {
		_number = number;
		_index = index;
	}

	public override string URL() {
		return "pvp/getleagueplaces/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		// Both fields pass false as the third AddField argument, whereas the ranking-data request
		// uses the two-argument overload.
		_params.AddField(TAG_NUMBER, _number.ToString(), false);
		_params.AddField(TAG_INDEX, _index.ToString(), false);
		return _params;
	}
}
}
