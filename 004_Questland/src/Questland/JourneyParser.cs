/*
 * Rebuilds the journey mission list held in GameMaster.World.JourneyMissions from server data.
 * BeforParseMultiple empties the container first, so a batch replaces missions instead of merging
 * with them. ParseData fills each JourneyData and hands a nested rewards dictionary to a shared
 * RewardParser. NotifyFinished then drops the journey timer, registers the current mission on the
 * hero's activity and raises NewJourneyMissions.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class JourneyParser : Parser<Mission, JourneyData>
    {
        private const string TAG_JOURNEY_ID = "id";
        private const string TAG_JOURNEY_END = "end";
        private const string TAG_JOURNEY_TITLE = "title";
        private const string TAG_JOURNEY_TIME = "time";
        private const string TAG_JOURNEY_COMPLETED = "completed";
        private const string TAG_JOURNEY_CURRENT = "current";
        private const string TAG_REWARDS = "rewards";

        private static readonly RewardParser _rewardParser = new RewardParser();

        protected override Mission GetTargetObject(Dictionary<string, object> data)
        {
            uint id = 0;
            // Returns null when the "id" tag does not parse, rather than looking up id 0.
            return TryParseType(TAG_JOURNEY_ID, data, ref id) ? GameMaster.World.JourneyMissions.GetMissionById(id) : null;
        }

        protected override void BeforParseMultiple()
        {
            base.BeforParseMultiple();

            // Runs after the base step; clearing here keeps missions absent from the new batch
            // from lingering.
            GameMaster.World.JourneyMissions.RemoveAllObjects();
        }

        protected override void ParseData(Dictionary<string, object> data, JourneyData storage)
        {
            TryParseType(TAG_JOURNEY_ID, data, ref storage.Id);
            TryParseType(TAG_JOURNEY_TITLE, data, ref storage.Name);
            TryParseType(TAG_JOURNEY_TIME, data, ref storage.TravelTime);
            TryParseType(TAG_JOURNEY_END, data, ref storage.EndTime);
            TryParseType(TAG_JOURNEY_COMPLETED, data, ref storage.Completed);
            TryParseType(TAG_JOURNEY_CURRENT, data, ref storage.Current);

            var rewardData = ConvertToDict(TAG_REWARDS, data);
            if (rewardData != null)
            {
                var reward = _rewardParser.ParseToObject(rewardData) as Reward;
                if (reward != null)
                {
                    storage.RewardData = reward.Data;
                }
            }
        }

        protected override MultiDataContainer<Mission, JourneyData> GetMultipleContainer()
        {
            return GameMaster.World.JourneyMissions;
        }

        public override void NotifyFinished()
        {
            Timer.RemoveTimer(TimerType.JourneyMission);

            Mission mission = GameMaster.World.JourneyMissions.CurrentMission;
            // With no current mission the hero's activity is left as it was.
            if (mission != null)
            {
                GameMaster.Hero.Activity.SetJourneyMission(mission);
            }

            GameMaster.Events.Rise(GameEventType.NewJourneyMissions);
        }
    }
}
