/*
 * Calls the journey/reload endpoint and sends no form fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class JourneyReloadRequest : HTTPRequest {
	public JourneyReloadRequest() : base(true) { }

	public override string URL() {
		return "journey/reload/";
	}
}
}
