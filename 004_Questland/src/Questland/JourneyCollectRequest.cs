/*
 * Posts one journey id, fixed at construction and sent as text under the key journeyID, to the
 * journey/collect endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class JourneyCollectRequest : HTTPRequest {
	private readonly uint _journeyID;

	protected const string TAG_JOURNEY_ID = "journeyID";

	public JourneyCollectRequest(uint journeyID) : base(true) {
		_journeyID = journeyID;
	}

	public override string URL() {
		return "journey/collect/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_JOURNEY_ID, _journeyID.ToString());
		return _params;
	}
}
}
