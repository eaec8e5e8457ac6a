/*
 * Parses boss challenge bar entries into GameMaster.World.BossChallengeBarDataContainer. Each
 * entry is a positional list of timestamp, hero ID, nick, boss name, boss level and hero level.
 * Dictionary payloads are ignored, and no event is raised when parsing ends.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class BossChallengeBarParser : Parser<BossChallengeBar, BossChallengeBarData>
    {
        protected override MultiDataContainer<BossChallengeBar, BossChallengeBarData> GetMultipleContainer()
        {
            return GameMaster.World.BossChallengeBarDataContainer;
        }
        
        protected override void ParseData(Dictionary<string, object> data, BossChallengeBarData storage) { }

        public override void ParseMutliple(List<object> list)
        {
            // Only forwards to the base implementation.
            base.ParseMutliple(list);
        }

        protected override void ParseData(List<object> data, BossChallengeBarData storage)
        {
            TryParseFromList(0, data, ref storage.Timestamp);
            TryParseFromList(1, data, ref storage.HeroId);
            TryParseFromList(2, data, ref storage.HeroNick);
            TryParseFromList(3, data, ref storage.BossName);
            TryParseFromList(4, data, ref storage.BossLevel);
            TryParseFromList(5, data, ref storage.HeroLevel);
        }

        public override void NotifyFinished()
        {
        }
    }
}
