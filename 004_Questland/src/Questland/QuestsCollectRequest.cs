/*
 * Collects one quest by posting its uint id as text under the key questID to the quests/collect
 * endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class QuestsCollectRequest : HTTPRequest {
		protected const string TAG_ACH_QUEST_ID = "questID";
		private readonly uint _questId;

		public QuestsCollectRequest(uint questID) : base(true) {
			_questId = questID;
		}

		public override string URL() {
			return "quests/collect/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			_params.AddField(TAG_ACH_QUEST_ID, _questId.ToString());

			return _params;
		}
	}
}
