/*
 * Reads per-sub-event progress numbers into EventNew.Progress. Each key of the payload is mapped
 * to a sub-event type through ServerDictionary and paired with its integer value, and
 * NewEventProgressInfo is raised afterwards.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class EventProgressParserNew : Parser<EventProgress, EventProgressData>
    {
        public override EventProgress GetTargetObject()
        {
            return GameMaster.World.EventNew.Progress;
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewEventProgressInfo);
        }

        protected override void ParseData(Dictionary<string, object> data, EventProgressData storage)
        {
            // Cleared first, so sub-events missing from this payload lose their old progress.
            storage.SubEventProgresses.Clear();

            foreach (var keyValue in data.Each())
            {
                var subeventType = ServerDictionary.GetSubeventType(keyValue.Key);
                var value = 0;

                // If the value does not convert to int, the entry is still added with 0.
                TryParseType(keyValue.Key, data, ref value);
                storage.SubEventProgresses.Add(subeventType, value);
            }
        }
    }
}
