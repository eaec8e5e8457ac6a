/*
 * Takes a bare integer rather than a dictionary: ParseCustom stores it as JourneyReload in the
 * shared timers data, then calls Refresh; input that does not convert changes nothing.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class JourneyTimeParser : Parser<GameTimers, TimersData>
    {
        public override void NotifyFinished() {}

        protected override void ParseData(Dictionary<string, object> data, TimersData storage)
        {
		}
		
		public override void ParseCustom(object data)
		{
			int journey = 0;
			if (Converter.TryConvert(data, ref journey))
			{
				GameMaster.World.Timers.Data.JourneyReload = journey;
				GameMaster.World.Timers.Refresh();
			}
		}
	}
}
