/*
 * Fetches rewards from the secretcode/getrewardsbyothers endpoint, posting the required score as
 * text under req_score, the same key the by-me request uses.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class SecretCodeGetRewardsByOthers : HTTPRequest {
		protected const string TAG_REQ_POINTS = "req_score";
		private readonly int _reqPoints;

		public SecretCodeGetRewardsByOthers(int reqPoints) : base(true) {
			_reqPoints = reqPoints;
		}

		public override string URL() {
            return "secretcode/getrewardsbyothers/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_REQ_POINTS, _reqPoints.ToString());

			return _params;
		}
	}
}
