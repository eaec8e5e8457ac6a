/*
 * Calls the service/battle3on3test endpoint through the parameterless base constructor, with no
 * form fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class ServiceBattleThreeOnThreeTestRequest : HTTPRequest {
		public ServiceBattleThreeOnThreeTestRequest() : base() {
		}

		public override string URL() {
			return "service/battle3on3test/";
		}
	}
}
