/*
 * Builds a BattleInfo for replay from a battle dictionary. Parse runs the base parsing with no
 * storage object, and the result comes back through StoreParsedData. The mode is None and location
 * info is skipped.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
    public class BattleReplayParser : BattleParser
    {
        /// <summary>
        /// Holds the last value handed to StoreParsedData, which Parse returns; it is null until a
        /// battle has been stored.
        /// </summary>
        private BattleInfo _parsedData = null;

        public override void NotifyFinished() { }

        protected override BattleModeType CurrentMode() { return BattleModeType.None; }
        protected override bool ShouldParseBattleLocationInfo() { return false; }

        protected override void StoreParsedData(BattleInfo battleInfo)
        {
            _parsedData = battleInfo;
        }

        public BattleInfo Parse(Dictionary<string, object> data)
        {
            ParseData(data, null);

            return _parsedData;
        }
    }
}
