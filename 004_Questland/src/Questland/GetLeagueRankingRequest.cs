/*
 * Asks the server for a league ranking of one quest group. The ranking type enum is translated
 * into a two-letter key, which is sent alongside the group id.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class GetLeagueRankingRequest : HTTPRequest
    {
        public enum RankingType
        {
            QuestEvent,
            BattleEvent,
            ChallengeBoss
        }

        private const string TAG_TYPE = "type";
        private const string TAG_QUESTS_GROUP = "id";

        private readonly int _questsGroupId;
        private readonly string _rankingTypeKey;

        public GetLeagueRankingRequest(int questsGroupId, RankingType rankingType) : base(true)
        {
            // Each enum member maps to its own key: QuestEvent to QE, BattleEvent to BE,
            // ChallengeBoss to CB. A cast value outside these three matches no case and leaves the
            // key null.
            switch (rankingType)
            {
                case RankingType.QuestEvent:
                    _rankingTypeKey = "QE";
                    break;
                case RankingType.BattleEvent:
                    _rankingTypeKey = "BE";
                    break;
                case RankingType.ChallengeBoss:
                    _rankingTypeKey = "CB";
                    break;
            }

            _questsGroupId = questsGroupId;
        }

        public override string URL()
        {
            return "rankings/getleagueranking/";
        }

        public override StoneWWWForm POSTParams()
        {
            var formData = new StoneWWWForm();

            // The translated key goes in the type field, and the group id goes in the generic id
            // field.
            formData.AddField(TAG_TYPE, _rankingTypeKey, true);
            formData.AddField(TAG_QUESTS_GROUP, _questsGroupId, true);

            return formData;
        }
    }
}
