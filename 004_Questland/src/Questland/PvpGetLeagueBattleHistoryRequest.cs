/*
 * Fetches league battle history from the pvp/getleaguelosinghistory endpoint and sends no form
 * fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PvpGetLeagueBattleHistoryRequest : HTTPRequest {
		public PvpGetLeagueBattleHistoryRequest() : base(true) {}

		public override string URL() {
			return "pvp/getleaguelosinghistory/";
		}
	}
}
