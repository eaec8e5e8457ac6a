/*
 * Fills the world's social bar container from entries sent as positional lists rather than
 * dictionaries, so only the list overload of ParseData reads anything.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class SocialBarParser : Parser<SocialBar, SocialBarData>
    {
        protected override MultiDataContainer<SocialBar, SocialBarData> GetMultipleContainer()
        {
            return GameMaster.World.SocialBarContainer;
        }

        protected override void ParseData(Dictionary<string, object> data, SocialBarData storage)
        {
        }

        public override void ParseMutliple(List<object> list)
        {
            base.ParseMutliple(list);
        }

        protected override void ParseData(List<object> data, SocialBarData storage)
        {
            // Fields are read by fixed position: timestamp, hero id, hero nick, reward id, reward
            // count, source, hero level. Inserting a field in the reply would shift every later
            // field.
            TryParseFromList(0, data, ref storage.TimeStamp);
            TryParseFromList(1, data, ref storage.HeroId);
            TryParseFromList(2, data, ref storage.HeroNick);
            TryParseFromList(3, data, ref storage.RewardId);
            TryParseFromList(4, data, ref storage.RewardCount);
            TryParseFromList(5, data, ref storage.Source);
            TryParseFromList(6, data, ref storage.HeroLevel);
        }

        public override void NotifyFinished()
        {
        }
    }
}
