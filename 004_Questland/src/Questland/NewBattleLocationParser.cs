/*
 * Reuses BattleLocationParser's field parsing but sends the results to the world's new battle
 * locations store, looking up each location by its id.
 */
using Tornelia.Stone.Network;
using System.Collections.Generic;

namespace Questland
{
    public class NewBattleLocationParser : BattleLocationParser
    {
        #region implemented abstract members of Parser

        public override void NotifyFinished()
        {
            // The update time is stamped before the event is queued, so listeners that run on the
            // next frame already see the new timestamp.
            GameMaster.World.NewBattleLocations.Data.UpdateTimestamp = Timer.Timestamp();
            GameMaster.Events.RiseNextFrame(GameEventType.NewBattleLocations);
        }

        protected override BattleLocation GetTargetObject(Dictionary<string, object> data)
        {
            int difficulty = 0;
            // The value read from TAG_LOCATION_ID is the lookup id; null is returned when it can't
            // be parsed.
            return TryParseType(TAG_LOCATION_ID, data, ref difficulty) ? GameMaster.World.NewBattleLocations.GetLocationById(difficulty) : null;
        }

        protected override MultiDataContainer<BattleLocation, BattleLocationData> GetMultipleContainer()
        {
            return GameMaster.World.NewBattleLocations;
        }

        #endregion
    }
}
