/*
 * Requests a simulated PvP fight against a hero, sending its id as text under the key hero_id2
 * with false as the third AddField argument.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class PvpSimulatePvpRequest : HTTPRequest {
		private const string TAG_HERO_ID = "hero_id2";
		private readonly uint _heroId;

		public PvpSimulatePvpRequest(uint heroId) {
			_heroId = heroId;
		}

		public override string URL() {
			return "pvp/simulatepvp/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_HERO_ID, _heroId.ToString(), false);
			return _params;
		}
	}
}
