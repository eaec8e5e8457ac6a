/*
 * Fills the level needed for each game feature into World.FeaturesUnlock. Each payload key is
 * mapped to a feature type by ServerDictionary.GetFeatureType, and its value is stored in
 * UnlockLevels. Finishing raises no event.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class FeaturesUnlockParser : Parser<FeaturesUnlock, FeaturesUnlockData>
    {
        public FeaturesUnlockParser() { }

        protected override void ParseData(Dictionary<string, object> data, FeaturesUnlockData storage)
        {
            // UnlockLevels is not cleared here, so only features named in this payload are
            // written.
            foreach (var keyValue in data.Each())
            {
                TryParseEnumWithValueToDict(keyValue.Key, data, storage.UnlockLevels, ServerDictionary.GetFeatureType);
            }
        }

        public override FeaturesUnlock GetTargetObject()
        {
            return GameMaster.World.FeaturesUnlock;
        }

        public override void NotifyFinished()
        {

        }
    }
}
