/*
 * Replaces the hero's welcome offer group list with the integer IDs from a server array;
 * object-shaped data is ignored.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroWelcomeOfferParser : Parser<HeroWelcomeOffer, HeroWelcomeOfferData>
    {
        public HeroWelcomeOfferParser()
        {
        }

        public override void ParseCustom(object data)
        {
            // no tags in data -> don't do anything
        }

        public override void ParseMutliple(List<object> data)
        {
            // Cleared first, so groups absent from the new array are dropped rather than kept.
            GameMaster.World.HeroWelcomeOffer.Data.SpecialOfferGroup.Clear();

            for(int i = 0; i < data.Count; ++i)
            {
                int offerGroupID = 0;
                TryParseFromList(i, data, ref offerGroupID);
                // Zero entries are skipped; for example, [5, 0, 7] leaves the groups 5 and 7.
                if (offerGroupID != 0)
                {
                    GameMaster.World.HeroWelcomeOffer.Data.SpecialOfferGroup.Add(offerGroupID);
                }
            }
        }

        public override void NotifyFinished()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, HeroWelcomeOfferData storage)
        {
        }
    }
}
