/*
 * Fills the world's single daily bonus object from a dictionary keyed by day number, where each
 * value is a reward dictionary parsed by a nested reward parser. GetTargetObject always returns
 * that shared instance, and SetTargetObject ignores replacements. NotifyFinished raises the
 * new-daily-rewards event.
 */
using System.Collections.Generic;
using System.IO;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class DailyBonusParser : Parser<DailyBonus, DailyBonusData>
    {

        private readonly RewardParser _rewardParser = new RewardParser();
        
        public DailyBonusParser() : base()
        {
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewDailyRewards);
        }

        protected override void ParseData(Dictionary<string, object> data, DailyBonusData storage)
        {
            // Cleared first, so days missing from this response do not survive from an earlier
            // one.
            storage.Rewards.Clear();
            foreach (var key in data.Keys)
            {
                int day = 0;
                // Three kinds of entry are skipped: keys that do not convert to an int, values
                // that are not dictionaries, and rewards that fail to parse. Only the first and
                // third are logged.
                if (Converter.TryConvert<int>(key, ref day) == false)
                {
                    Log.Message(MessageType.Warning, "cannot convert daily bonus day number: " + key);
                    continue;
                }
                var entry = ConvertToDict(key, data);
                if (entry == null)
                {
                    continue;
                }
                var reward = _rewardParser.ParseToObject(entry) as Reward;
                if (reward == null)
                {
                    Log.Message(MessageType.Warning, "cannot parse daily bonus reward day: " + day);
                    continue;
                }
                // Wraps the parsed reward data in a new Reward through DataObject.Create and
                // stores its Data under the day. If two keys convert to the same day, the one
                // processed later overwrites the earlier.
                storage.Rewards[day] = DataObject<RewardData>.Create<Reward>(reward.Data).Data;
            }
        }

        public override DailyBonus GetTargetObject()
        {
            return GameMaster.World.DailyBonus;
        }

        public override void SetTargetObject(DailyBonus obj)
        {
            // cannot set it, there is only one instance for that data
        }
    }
}
