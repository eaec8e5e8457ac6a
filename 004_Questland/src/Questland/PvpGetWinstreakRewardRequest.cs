/*
 * Posts a winstreak reward number as text under the key reward_no to the pvp/getwinstreakreward
 * endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PvpGetWinstreakRewardRequest : HTTPRequest {
		private const string TAG_NUMBER = "reward_no";
		private readonly int _number;

		public PvpGetWinstreakRewardRequest(int number) {
			_number = number;
		}

		public override string URL() {
			return "pvp/getwinstreakreward/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_NUMBER, _number.ToString(), false);
			return _params;
		}
	}
}
