/*
 * Starts a journey by posting the given mission id to the journey/start endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class JourneyStartRequest : HTTPRequest {
	protected const string TAG_JOURNEY_ID = "journeyID";
	private readonly uint _missionId;

	public JourneyStartRequest(uint missionId) : base(true) {
		_missionId = missionId;
	}

	public override string URL() {
		return "journey/start/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		// The value stored as _missionId goes out under the key journeyID, the same key the finish
		// and collect requests use.
		_params.AddField(TAG_JOURNEY_ID, _missionId.ToString());
		return _params;
	}
}
}
