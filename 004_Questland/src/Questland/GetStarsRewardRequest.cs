using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Collects the reward of one stars milestone of a location at a difficulty; the milestone is
    /// counted from 0, as the location keeps them.
    /// </summary>
    public class GetStarsRewardRequest : HTTPRequest
    {
        private const string TAG_LOCATION_ID = "locationID";
        private const string TAG_DIFFICULTY = "difficulty";
        private const string TAG_MILESTONE = "milestone";

        private readonly int _locationId;
        private readonly BattleDifficulty _difficulty;
        private readonly int _milestoneIndex;

        public GetStarsRewardRequest(int locationId, BattleDifficulty difficulty, int milestoneIndex) : base(true)
        {
            _locationId = locationId;
            _difficulty = difficulty;
            _milestoneIndex = milestoneIndex;
        }

        public override string URL()
        {
            return "battle/starsreward/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();
            form.AddField(TAG_LOCATION_ID, _locationId.ToString());
            form.AddField(TAG_DIFFICULTY, ServerDictionary.GetBattleDifficulty(_difficulty));
            form.AddField(TAG_MILESTONE, _milestoneIndex.ToString());
            return form;
        }
    }
}
