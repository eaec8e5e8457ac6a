/*
 * Copies the tower cooldown from the server into the world's GameTimers data, then asks those
 * timers to refresh once parsing ends.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class TimersParser : Parser<GameTimers, TimersData>
    {
        private const string TAG_TOWER_COOLDOWN = "tower_cooldown";

        public override void NotifyFinished()
        {
            // Refresh runs after parsing, so it sees the new TowerReload value.
            GameMaster.World.Timers.Refresh();
        }

        public override GameTimers GetTargetObject()
        {
            return GameMaster.World.Timers;
        }

        protected override void ParseData(Dictionary<string, object> data, TimersData storage)
        {
            TryParseType(TAG_TOWER_COOLDOWN, data, ref storage.TowerReload);
        }
    }
}
