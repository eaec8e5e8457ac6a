/*
 * Updates daily-points rewards in the world's DailyPoints container. For each dictionary,
 * GetTargetObject finds the existing reward by its "no" number. ParseData fills in the number,
 * reward item, required points, premium flag and gold flag. NotifyFinished raises the
 * new-daily-points event on the next frame rather than immediately.
 */
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Stone.Network;

namespace Questland
{
    public class DailyPointsRewardParser : Parser<DailyPointsReward, DailyPointsRewardData>
    {
        private const string TagNumber = "no";
        private const string TagRewardID = "item";
        private const string TagRequiredPoints = "req_points";
        private const string TAG_PREMIUM = "premium";
        private const string TAG_GOLD = "gold";

        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        public DailyPointsRewardParser()
        {
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.RiseNextFrame(GameEventType.NewDailyPoints);
        }

        protected override DailyPointsReward GetTargetObject(Dictionary<string, object> data)
        {
            int number = 0;
            // If the number is missing or cannot be parsed, null is returned and no existing
            // reward is picked. Otherwise the result is whatever GetDailyRewardByNumber returns
            // for that number.
            return TryParseType(TagNumber, data, ref number)
                ? GameMaster.World.DailyPoints.GetDailyRewardByNumber(number)
                : null;
        }

        protected override void ParseData(Dictionary<string, object> data, DailyPointsRewardData storage)
        {
            TryParseType(TagNumber, data, ref storage.Number);
            // The item entry is a list that is passed straight to the template reward parser,
            // which receives whatever ConvertToList returns.
            storage.RewardItem = _templateRewardParser.ParseItem(ConvertToList(TagRewardID, data));
            TryParseType(TagRequiredPoints, data, ref storage.RequiredPoints);
            TryParseType(TAG_PREMIUM, data, ref storage.Premium);
            TryParseType(TAG_GOLD, data, ref storage.Gold);
        }

        protected override MultiDataContainer<DailyPointsReward, DailyPointsRewardData> GetMultipleContainer()
        {
            // Parses of multiple entries go into the shared DailyPoints container.
            return GameMaster.World.DailyPoints;
        }
    }
}
