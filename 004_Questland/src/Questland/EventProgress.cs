/*
 * Reads per-subevent progress from the data; a type with no entry yields 0 because TryGetValue
 * leaves value at its default.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class EventProgress : DataObject<EventProgressData>
    {
        public int GetSubEventProgress(SubeventType type)
        {
            int value;
            Data.SubEventProgresses.TryGetValue(type, out value);
            return value;
        }
    }
}
