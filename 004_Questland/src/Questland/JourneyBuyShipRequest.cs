/*
 * Posts a ship id to the journey/buyship endpoint, passing the int directly to AddField instead of
 * converting it to a string first.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class JourneyBuyShipRequest : HTTPRequest {
	private readonly int _shipId;

	protected const string TAG_SHIP_ID = "shipID";

	/// <summary>
	/// A subclass built through this constructor leaves _shipId at 0, and POSTParams then sends 0
	/// unless the subclass overrides it.
	/// </summary>
	protected JourneyBuyShipRequest() : base(true) { }

	public JourneyBuyShipRequest(int shipId) : base(true) {
		_shipId = shipId;
	}

	public override string URL() {
		return "journey/buyship/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_SHIP_ID, _shipId, true);
		return _params;
	}
}
}
