/*
 * Fetches the journey list with no form fields and always sets WaitForServerResponse to true.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class JourneyListRequest : HTTPRequest {
	public JourneyListRequest() : base(true) {
		WaitForServerResponse = true;
	}

	public override string URL() {
		return "journey/list/";
	}
}
}
