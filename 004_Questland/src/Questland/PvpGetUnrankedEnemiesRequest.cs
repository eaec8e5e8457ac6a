/*
 * Fetches unranked enemies from the pvp/getunrankedenemies endpoint and sends no form fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PvpGetUnrankedEnemiesRequest : HTTPRequest {
		public PvpGetUnrankedEnemiesRequest() { }

		public override string URL() {
			return "pvp/getunrankedenemies/";
		}
	}
}
