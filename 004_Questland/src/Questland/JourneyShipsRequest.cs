/*
 * Calls the journey/ships endpoint through the base class's parameterless constructor.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class JourneyShipsRequest : HTTPRequest {
	public JourneyShipsRequest() { }

	public override string URL() {
		return "journey/ships/";
	}
}
}
