/*
 * Reads the promoted emblem of the event, giving its id and a table of multipliers per gear
 * quality keyed by server quality strings.
 */
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class FeaturedEmblem : InfoEntityData
    {

        private const string TAG_EMBLEM_ID = "emblem_id";
        private const string TAG_QUALITIES = "qualities";

        private Dictionary<GearItem.ItemQuality, float> _cachedMultipliers;

        public FeaturedEmblem(InterEntity entity) : base(entity)
        {
            // Only logs an error when the emblem node has no children, and construction still
            // completes.
            var keyNames = Entity.ChildrenKeys();

            if (keyNames.Count <= 0)
            {
                GLog.Error("There is no featured emblem id");
                return;
            }
        }

        public uint EmblemId
        {
            get { return Value<uint>(Entity, false, TAG_EMBLEM_ID); }
        }

        public Dictionary<GearItem.ItemQuality, float> QualityToMultiplier
        {
            get
            {
                if(_cachedMultipliers != null)
                {
                    return _cachedMultipliers;
                }

                _cachedMultipliers = new Dictionary<GearItem.ItemQuality, float>();
                // Each key under qualities is converted to a string and mapped to a GearItem
                // quality through ServerDictionary. Keys that fail conversion are logged and
                // skipped. The table is built once per instance.
                Entity.GetChildrenWithKeys<int>((entity,o) =>
                {
                    string qualityServerKey = string.Empty;
                    if(!Converter.TryConvert(o, ref qualityServerKey))
                    {
                        GLog.Warning("cannot convert quality");
                        return 0;
                    }

                    var quality = ServerDictionary.GearItemQuality(qualityServerKey);

                    float multiplier;
                    entity.TryGetValue(out multiplier);

                    // Two server keys that map to the same quality leave the last one read.
                    _cachedMultipliers[quality] = multiplier;

                    return 0;
                }, TAG_QUALITIES);

                return _cachedMultipliers;
            }
        }
    }
}
