/*
 * Defines a request that posts an empty form to the guild/dissmissowner/ endpoint and waits for
 * the server's reply.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class GuildDismissOwner : HTTPRequest {
		public GuildDismissOwner() : base(true) {
			WaitForServerResponse = true;
		}
		public override string URL() {
			return "guild/dissmissowner/";
		}
		public override StoneWWWForm POSTParams() {
			return new StoneWWWForm();
		}
	}
}
