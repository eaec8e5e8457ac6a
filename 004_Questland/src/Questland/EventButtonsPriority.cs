/*
 * Maps subevent types to a button priority number and pairs a bottom button with its priority and
 * subevent type. The shared table assigns 0 to the ten chest types, 1 to the five spin types and 2
 * to every other type, so lower numbers mark the types named as higher priority.
 */
using System.Collections.Generic;

namespace Questland
{
    /// <summary>
    /// Holds one bottom event button together with its subevent type and the priority number looked
    /// up for it.
    /// </summary>
    public class EventButtonsPriority
    {
        public int Priority { get; set; }
        public QLEventBottomButtonBehaviour Button { get; set; }
        public SubeventType SubEventType { get; set; }
    }

    public class EventButtonsPriorityDictionary
    {
        private static EventButtonsPriorityDictionary _instance;

        private const int HIGHEST_PRIORITY = 0;
        private const int NORMAL_PRIORITY = 1;
        private const int LOWEST_PRIORITY = 2;

        private readonly Dictionary<SubeventType, int> _subEventDict = new Dictionary<SubeventType, int>();

        public EventButtonsPriorityDictionary()
        {
            _subEventDict.Add(SubeventType.Chest1, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest2, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest3, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest4, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest5, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest6, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest7, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest8, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest9, HIGHEST_PRIORITY);
            _subEventDict.Add(SubeventType.Chest10, HIGHEST_PRIORITY);

            _subEventDict.Add(SubeventType.Spin1, NORMAL_PRIORITY);
            _subEventDict.Add(SubeventType.Spin2, NORMAL_PRIORITY);
            _subEventDict.Add(SubeventType.Spin3, NORMAL_PRIORITY);
            _subEventDict.Add(SubeventType.Spin4, NORMAL_PRIORITY);
            _subEventDict.Add(SubeventType.Spin5, NORMAL_PRIORITY);
    }

        public static EventButtonsPriorityDictionary Instance
        {
            // Created on first access; the constructor is public, so separate instances with the
            // same table can also exist.
            get { return _instance ?? (_instance = new EventButtonsPriorityDictionary()); }
        }

        public int GetPriorityBySubeventType(SubeventType type)
        {
            int priority;

            // Unlisted types fall back to LOWEST_PRIORITY (2); for example, Spin3 gives 1 and
            // Chest10 gives 0.
            if (_subEventDict.TryGetValue(type, out priority))
            {
                return priority;
            }

            return LOWEST_PRIORITY;
        }
    }
}
