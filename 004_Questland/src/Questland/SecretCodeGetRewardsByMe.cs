/*
 * Fetches rewards from the secretcode/getrewardsbyme endpoint, posting the required score as text
 * under the key req_score.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class SecretCodeGetRewardsByMe : HTTPRequest {
		protected const string TAG_REQ_POINTS = "req_score";
		readonly int _reqPoints;

		public SecretCodeGetRewardsByMe(int reqPoints) : base(true) {
			_reqPoints = reqPoints;
		}

		public override string URL() {
            return "secretcode/getrewardsbyme/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
            _params.AddField(TAG_REQ_POINTS, _reqPoints.ToString());

			return _params;
		}
	}
}
