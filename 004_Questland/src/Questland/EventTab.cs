/*
 * Wraps one event tab and works out whether it has started, how long it has left and how it sorts
 * against other tabs. A tab whose first subevent in the world's EventNew is of type NoobWeek
 * counts as always started, never expired and with 0 seconds left. The first subevent is looked up
 * lazily and cached until Clean.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using UnityEngine;

namespace Questland
{
    public class EventTab : DataObject<EventTabData>, IComparable<EventTab>
    {
        private SubEvent _firstSubEvent;

        public int Id
        {
            get { return Data.Id; }
        }

        private SubEvent FirstSubEventInTab
        {
            // A null lookup result is not cached, so the search repeats on each read until a
            // subevent is found.
            get { return _firstSubEvent ?? (_firstSubEvent = GameMaster.World.EventNew.GetFirstSubEventFromTab(Id)); }
        }

        public double SecondsLeft
        {
            get
            {
                if (HasNoobWeek)
                {
                    return 0;
                }
                double currentTimeStamp = Timer.Timestamp();
                // Takes the smaller of the event's end and the tab's own expiration, measured from
                // now and clamped at 0. For example, an event end of now+500 and a tab expiry of
                // now+200 give 200.
                return Math.Max(0, Math.Min(GameMaster.World.EventNew.Data.EndTimestamp - currentTimeStamp, Data.ExpirationTimestamp - currentTimeStamp));
            }
        }

        public bool HasStarted
        {
            get { return HasNoobWeek || Data.StartTimestamp <= Timer.Timestamp(); }
        }

        public bool IsExpired
        {
            get
            {
                if (HasNoobWeek)
                {
                    return false;
                }
                return SecondsLeft <= 0;
            }
        }

        public bool HasNoobWeek
        {
            get
            {
                return FirstSubEventInTab != null && FirstSubEventInTab.Type == SubeventType.NoobWeek;
            }
        }

        public void GetTabTopGraphic(Action<GameObject> onLoaded)
        {
            AssetBundleInfo bundleInfo = GameMaster.Resources.GetAssetBundleInfo(Data.GraphicID);
            ResourceLoader.LoadGameObjectFromBundle(bundleInfo, onLoaded);
        }

        public int CompareTo(EventTab obj)
        {
            if (HasNoobWeek || obj.HasNoobWeek)
            {
                // NoobWeek tabs sort first: if only this tab has it, false.CompareTo(true) gives
                // -1.
                return obj.HasNoobWeek.CompareTo(HasNoobWeek);
            }

            // Times within 0.1 s are treated as equal and ordered by ascending Priority; otherwise
            // the tab with less time left comes first.
            if (Math.Abs(obj.SecondsLeft - SecondsLeft) < 0.1)
            {
                return Data.Priority.CompareTo(obj.Data.Priority);
            }
            return SecondsLeft.CompareTo(obj.SecondsLeft);
        }

        public List<SubEvent> GetSubEventsForThisTab()
        {
            var subEvents = new List<SubEvent>();
            List<SubEvent> allSubEvents = GameMaster.World.EventNew.GetAllSubEvents();
            for (int i = 0, count = allSubEvents.Count; i < count; ++i)
            {
                if (allSubEvents[i].TabId == Id)
                {
                    subEvents.Add(allSubEvents[i]);
                }
            }
            subEvents.Sort();
            return subEvents;
        }

        public override void Clean()
        {
            _firstSubEvent = null;
            base.Clean();
        }
    }
}
