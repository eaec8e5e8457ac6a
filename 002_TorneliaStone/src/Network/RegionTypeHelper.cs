/*
 * Maps each RegionType to its short region code through a fixed lookup table.
 */
using System.Collections.Generic;

namespace Tornelia.Stone.Network
{
    public class RegionTypeHelper
    {
        private static readonly Dictionary<RegionType, string> _regionToShortName = new()
        {
            { RegionType.Unknown, "unknown" },
            { RegionType.Europe, "eu2" },
            { RegionType.Veterans, "eu" },
            { RegionType.USA, "us" },
            { RegionType.Asia, "as" }
        };

        public static string RegionToShortString(RegionType region)
        {
            // Indexer lookup, so a RegionType value with no entry in the table throws
            // KeyNotFoundException instead of returning a default.
            return _regionToShortName[region];
        }
    }
}
