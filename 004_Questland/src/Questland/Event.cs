/*
 * Wraps the current event's data: its subevents, tabs, timing and popup. It also holds shared
 * containers for top players, progress, per-subevent milestone taken flags and rankings, which
 * SubEvent and EventTab read through GameMaster.World.EventNew. Subevent and tab accessors rebuild
 * wrapper lists from Data on each call, so results reflect the data at call time. Start, end and
 * expiry checks compare Data timestamps with Timer.Timestamp(), and ClearEvent resets the data
 * fields to empty values. UpdateSeenEvents keeps the saved seen-subevent record in
 * GameplaySettings in line with what the visible tabs still contain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using UnityEngine;
using Zenject;

namespace Questland
{
    public class Event : DataObject<EventData>
    {
        public readonly TopEventRankingPlayers TopPlayers = new TopEventRankingPlayers();
        public readonly EventProgress Progress = new EventProgress();
        /// <summary>
        /// Taken flags per subevent type, indexed by 0-based milestone; SubEvent.GetMilestones,
        /// GetMilestone and SetMilestoneAsTaken read and update these lists.
        /// </summary>
        public readonly Dictionary<SubeventType, List<bool>> MilestonesTaken = new Dictionary<SubeventType, List<bool>>();
        public readonly EventRankings Ranking = new EventRankings();

        public int Id
        {
            get { return Data.Id; }
        }

        public bool IsSubEventActive(SubeventType type)
        {
            List<SubEvent> subEvents = GetSubEventsByType(type);
            // True when at least one subevent of the type exists; GetSubEventsByType returns an
            // empty list, not null, when none match.
            return subEvents != null && subEvents.Count > 0;
        }

        public List<SubEvent> GetSubEventsByType(SubeventType type)
        {
            List<SubEvent> subEvents = new List<SubEvent>();
            // Reading SubEvents builds a fresh list each time, so it is read once into a local
            // before the loop.
            List<SubEvent> allSubEvents = SubEvents;
            for (int i = 0, count = allSubEvents.Count; i < count; ++i)
            {
                if (allSubEvents[i].Type == type)
                {
                    subEvents.Add(allSubEvents[i]);
                }
            }
            return subEvents;
        }

        public SubEvent GetSubEventsByTypeAndFlow(SubeventType type, SubeventFlowType flow)
        {
            for (int i = 0, count = Data.SubEvents.Count; i < count; ++i)
            {
                SubEventData found_subevent = Data.SubEvents[i];
                if (found_subevent.Type == type && found_subevent.FlowType == flow)
                {
                    return DataObject<SubEventData>.Create<SubEvent>(found_subevent);
                }
            }
            return null;
        }

        public List<SubEvent> SubEvents
        {
            get
            {
                var subEvents = new List<SubEvent>();
                for (int i = 0, count = Data.SubEvents.Count; i < count; ++i)
                {
                    SubEvent subEvent = DataObject<SubEventData>.Create<SubEvent>(Data.SubEvents[i]);
                    if (subEvent != null)
                    {
                        subEvents.Add(subEvent);
                    }
                }

                return subEvents;
            }
        }

        public string Name
        {
            get { return Data.Name; }
        }

        public AssetBundleInfo GetPopupBundleInfo()
        {
            return Data.PopupGraphicID > 0? GameMaster.Resources.GetAssetBundleInfo(Data.PopupGraphicID) : null;
        }

        public int ExpireTime
        {
            get
            {
                // Seconds left on the event expiration timer, or 0 when no such timer exists.
                return Timer.HasTimer(TimerType.EventExpiration) ? Timer.GetSecondsLeft(TimerType.EventExpiration) : 0;
            }
        }

        public DateTime StartDateTime
        {
            get { return Timer.UnixTimeStampToDateTime(Data.StartTimeStamp); }
        }

        /// <summary>
        /// Only removes an existing expiration timer; it does not create a new one.
        /// </summary>
        public void SetupTimer()
        {
            if (Timer.HasTimer(TimerType.EventExpiration))
            {
                Timer.RemoveTimer(TimerType.EventExpiration);
            }
        }

        public int GetSecondsLeft()
        {
            // End minus now, clamped at 0: with EndTimestamp 1300 and now 1200 the result is 100,
            // and with now 1400 it is 0.
            return Mathf.Max(0, (int)(Data.EndTimestamp - Timer.Timestamp()));
        }

        public Info GetEventInfoPopup()
        {
            // No popup is returned when this event's popup was the last one viewed or when there
            // is no graphic bundle for it.
            if (GameplaySettings.LastViewedEventPopup.Get() == Id || GetPopupBundleInfo() == null)
            {
                return null;
            }
            return DataObject<InfoData>.Create<Info>(new InfoData { PopupGraphicID = Data.PopupGraphicID, IsEventPopup = true});
        }

        public bool IsUsingNewEventsSystem
        {
            get { return Data.IsUsingNewEvents; }
        }

        public EventTab GetTab(int tabId)
        {
            for (int i = 0, count = Data.EventTabs.Count; i < count; ++i)
            {
                EventTabData data = Data.EventTabs[i];
                if (data.Id == tabId)
                {
                    return DataObject<EventTabData>.Create<EventTab>(data);
                }
            }
            return null;
        }

        public List<EventTab> GetTabs()
        {
            var result = new List<EventTab>();
            for (int i = 0, count = Data.EventTabs.Count; i < count; ++i)
            {
                EventTab tab = DataObject<EventTabData>.Create<EventTab>(Data.EventTabs[i]);
                // Only tabs that have started and are not expired are kept. Sort then orders them
                // with EventTab.CompareTo, so noob week tabs come first and the rest are ordered
                // by time left, then by priority.
                if (!tab.HasStarted || tab.IsExpired)
                {
                    continue;
                }
                result.Add(tab);
            }
            result.Sort();
            return result;
        }

        public SubEvent GetFirstSubEventFromTab(int tabId)
        {
            for (int i = 0, count = Data.SubEvents.Count; i < count; ++i)
            {
                if (Data.SubEvents[i].TabId == tabId)
                {
                    return DataObject<SubEventData>.Create<SubEvent>(Data.SubEvents[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns only the first subevent of the type, unlike GetSubEventsByType, which returns
        /// all of them.
        /// </summary>
        public SubEvent GetSubEventByType(SubeventType currentType)
        {
            for (int i = 0, count = Data.SubEvents.Count; i < count; ++i)
            {
                if (Data.SubEvents[i].Type == currentType)
                {
                    return DataObject<SubEventData>.Create<SubEvent>(Data.SubEvents[i]);
                }
            }

            return null;
        }

        public List<SubEvent> GetAllSubEvents()
        {
            var result = new List<SubEvent>();
            for (int i = 0, count = Data.SubEvents.Count; i < count; ++i)
            {
                result.Add(DataObject<SubEventData>.Create<SubEvent>(Data.SubEvents[i]));
            }
            return result;
        }

        public bool IsActive()
        {
            // These three checks use the flag on GameMaster.World.EventNew rather than this
            // instance's Data, and they return false when the new events system is off. IsActive
            // only checks the end time, so it is also true before the start. When EndTimestamp
            // equals now, the event is active and not expired.
            return GameMaster.World.EventNew.IsUsingNewEventsSystem && Data.EndTimestamp >= Timer.Timestamp();
        }

        public bool IsStarted()
        {
            return GameMaster.World.EventNew.IsUsingNewEventsSystem && Data.StartTimeStamp <= Timer.Timestamp();
        }

        public bool IsExpired()
        {
            return GameMaster.World.EventNew.IsUsingNewEventsSystem && Data.EndTimestamp < Timer.Timestamp();
        }

        public void ClearEvent()
        {
            // Clears the data fields and the hero's event flag; TopPlayers, Progress,
            // MilestonesTaken and Ranking are left as they are.
            Data.EventTabs.Clear();
            Data.SubEvents.Clear();
            Data.EndTimestamp= 0;
            Data.StartTimeStamp= 0;
            Data.Id = 0;
            Data.Name = String.Empty;
            Data.PopupGraphicID = 0;
            GameMaster.Hero.Data.IsEventActive = false;
        }

        public void UpdateSeenEvents()
        {
            GameplaySettings.EventsSeen.Modify(
                (Dictionary<int, List<SubeventType>> saved) =>
                {
                    // Only tabs returned by GetTabs are pruned, so saved entries for tabs that
                    // have not started or have expired are kept.
                    List<EventTab> tabs = GetTabs();
                    for (int i = 0; i < tabs.Count; i++)
                    {
                        EventTab tab = tabs[i];
                        if (!saved.ContainsKey(tab.Id))
                        {
                            continue;
                        }

                        // GetSubEventsForThisTab reads the world's EventNew subevents, not this
                        // instance's, and filters them by tab id.
                        List<SubeventType> seenEvents = tab.GetSubEventsForThisTab().Select(x => x.Type).ToList();
                        List<SubeventType> savedEvents = saved[tab.Id];
                        // savedEvents is the same list as saved[tab.Id], so it is walked backwards
                        // to keep indices valid while Remove shrinks it. For example, saved
                        // [Spin1, Chest1] with only Chest1 still in the tab leaves [Chest1].
                        for (int idx = savedEvents.Count - 1; idx >= 0; --idx)
                        {
                            if (!seenEvents.Contains(savedEvents[idx]))
                            {
                                saved[tab.Id].Remove(savedEvents[idx]);
                            }
                        }
                    }

                    return saved;
                });
        }
    }
}
