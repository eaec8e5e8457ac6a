/*
 * Records which milestone rewards of each sub-event have been claimed. The dictionary maps
 * sub-event type keys to lists of flags, one per milestone in order. For each recognised type, the
 * flags are stored in EventNew.MilestonesTaken and copied onto the matching sub-event's milestone
 * rewards. NotifyFinished then raises a milestone-claimed event.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class EventMilestonesTakenParser : Parser<NullRevertible, NullData>
    {
        public EventMilestonesTakenParser()
        {
            // Nothing here
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.EventMilestoneClaimed);
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            foreach (var record in data.Each())
            {
                var subEventType = ServerDictionary.GetSubeventType(record.Key);
                // Keys that map to SubeventType.None are skipped, as are missing or empty flag
                // lists, so those types keep their earlier state.
                if (subEventType == SubeventType.None)
                {
                    continue;
                }
                
                var takenData = ConvertToList(record.Key, data);
                if (takenData is null || takenData.Count == 0)
                {
                    continue;
                }

                var milestonesTaken = new List<bool>();
                for (int i = 0, count = takenData.Count; i < count; i++)
                {
                    // Starts at false for every element, so no value carries over from the
                    // previous element.
                    var isMilestoneTaken = false;
                    TryParseFromList(i, takenData, ref isMilestoneTaken);
                    milestonesTaken.Add(isMilestoneTaken);
                }

                // The new flag list replaces any earlier list for this type, even when no matching
                // sub-event is found.
                GameMaster.World.EventNew.MilestonesTaken[subEventType] = milestonesTaken;
                var subEvent = GameMaster.World.EventNew.GetSubEventByType(subEventType);
                if (subEvent != null)
                {
                    var eventMilestones = subEvent.Data.NewMilestones;
                    for (int i = 0, count = milestonesTaken.Count; i < count; i++)
                    {
                        // Flags beyond the sub-event's milestone count are ignored, and milestones
                        // without a reward are skipped. For example, five flags against three
                        // milestones update only the first three rewards.
                        if (eventMilestones.Count <= i)
                        {
                            continue;
                        }
                        var eventMilestone = eventMilestones[i];
                        if (eventMilestone.Reward is null)
                        {
                            continue;
                        }
                        eventMilestone.Reward.IsTaken = milestonesTaken[i];
                    }
                }
            }
        }
    }
}
