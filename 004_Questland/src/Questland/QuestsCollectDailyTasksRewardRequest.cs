/*
 * Collects a daily tasks reward by posting the reward number as text under the key rewardNO to the
 * quests/collectdailytasksreward endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class QuestsCollectDailyTasksRewardRequest : HTTPRequest {
		private const string TAG_REWARD_ID = "rewardNO";
		private int _rewardID;

		public QuestsCollectDailyTasksRewardRequest(int rewardID) : base(true) {
			_rewardID = rewardID;
		}

		public override string URL() {
			return "quests/collectdailytasksreward/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
            _params.AddField(TAG_REWARD_ID, _rewardID.ToString());

			return _params;
		}
	}
}
