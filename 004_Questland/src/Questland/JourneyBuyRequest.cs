/*
 * Sends one journey id, fixed at construction and converted to text, to the journey/finishnow
 * endpoint under the key journeyID.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class JourneyBuyRequest : HTTPRequest {
	private readonly uint _journeyID;

	protected const string TAG_JOURNEY_ID = "journeyID";

	public JourneyBuyRequest(uint journeyID) : base(true) {
		_journeyID = journeyID;
	}

	public override string URL() {
		return "journey/finishnow/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_JOURNEY_ID, _journeyID.ToString());
		return _params;
	}
}
}
