/*
 * Tracks the current battle event stored in the shared data tree and answers the game's questions
 * about it: event and craft timing, modes, milestones, banner graphics and local notifications.
 * The constructor registers policies on the data root so that changes under the watched paths
 * clear the mode and milestone caches, reset the multiplier cache, rebuild the event location
 * timers or reschedule notifications. It then opens InterEntity handles onto the same paths, and
 * the getters read through those handles. Modes are read once into a dictionary keyed by mode
 * type, and every mode query reuses it until a policy clears it; milestones are cached the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Utils;
using DataEntity;
using Zenject;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    /// Holds no event data of its own beyond two caches; everything else is read from the data tree
    /// when it is asked for, so results follow the latest server data.
    /// </summary>
    public class BattleEvent
    {
        /// <summary>
        /// Top-level key shared by most watched paths; the hero's collected tiers and the guild
        /// ranking winner sit directly under the root instead.
        /// </summary>
        public const string CURRENT_EVENT_PATH = "current_event2";

        public const string BATTLE_EVENT_PATH = "battle_subevent";
        /// <summary>
        /// Handle on the battle subevent node, which holds start and end, graphics ids, the craft
        /// window and the subevent place; IsBattleEventReceived reports its validity.
        /// </summary>
        private InterEntity _entity;
        private string MODES_PATH = "modes";

        private InterEntity _modesRoot;

        private const string MILESTONES_TIERS = "milestone_tiers";
        /// <summary>
        /// Tier definitions; each child is wrapped as a MilestonesTier when the milestones are
        /// built.
        /// </summary>
        private InterEntity _milestonesRoot;

        private const string HERO_MILESTONES_COLLECTED_TIERS = "hero_battleevent_milestone_tiers";
        /// <summary>
        /// Per-tier claim flags for the hero, read as ints where 1 means claimed.
        /// </summary>
        private InterEntity _heroCollectedTiers;

        private const string EVENT_GUILD_RANK_WINNER = "battle_event_guild_rank_winner";
        private InterEntity _eventGuildRankingWinner;

        private const string EVENT_NOTIFICATIONS = "event_notifications";
        private InterEntity _eventNotifications;

        private BattleEventMultipliers _multipliers;

        /// <summary>
        /// Filled lazily by AvailableModes and set to null by the modes policy on create, update or
        /// invalidate, so the next read rebuilds it from the data.
        /// </summary>
        private Dictionary<EventMode, SingleEventMode> _cachedModes;
        /// <summary>
        /// Built by BattleEventMilestones; RefreshMilestones nulls it when either the tier
        /// definitions or the hero's collected tiers change, because each milestone combines both
        /// sources.
        /// </summary>
        private List<BattleEventMilestone> _cachedMilestones;

        [Inject]
        public BattleEvent(IDataRoot root)
        {
            // Any create or update of the subevent node queues UpdateTimers through the job system
            // two frames later instead of calling it inside the policy callback.
            root.Policies.Add(DataRoot.CreatePolicyPath(CURRENT_EVENT_PATH, BATTLE_EVENT_PATH), new Policy(
                    new Policy.ExecuteOnCreate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, UpdateTimers, this));
                    }),
                    new Policy.ExecuteOnUpdate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, UpdateTimers, this));
                    })
                )
            );
            // Notifications are rescheduled directly, with no delay, whenever the notifications
            // node is created or updated.
            root.Policies.Add(DataRoot.CreatePolicyPath(CURRENT_EVENT_PATH, EVENT_NOTIFICATIONS), new Policy(
                    new Policy.ExecuteOnCreate(UpdateNotifications),
                    new Policy.ExecuteOnUpdate(UpdateNotifications)
                )
            );
            // Slot multipliers, featured items and the featured emblem all feed
            // BattleEventMultipliers, so any change, invalidation included, queues a deferred
            // reset of its cache. The lambda reads _multipliers when it runs, so it uses the
            // instance assigned further down in this constructor.
            root.Policies.Add(DataRoot.CreatePolicyPath(CURRENT_EVENT_PATH, BATTLE_EVENT_PATH, "slots_multiply_items"), new Policy(
                    new Policy.ExecuteOnCreate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    }),
                    new Policy.ExecuteOnUpdate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    }),
                    new Policy.ExecuteOnInvalidate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    })
                )
            );
            root.Policies.Add(DataRoot.CreatePolicyPath(CURRENT_EVENT_PATH, BATTLE_EVENT_PATH, "featured_items"), new Policy(
                    new Policy.ExecuteOnCreate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    }),
                    new Policy.ExecuteOnUpdate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    }),
                    new Policy.ExecuteOnInvalidate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    })
                )
            );
            root.Policies.Add(DataRoot.CreatePolicyPath(CURRENT_EVENT_PATH, BATTLE_EVENT_PATH, "featured_emblem"), new Policy(
                    new Policy.ExecuteOnCreate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    }),
                    new Policy.ExecuteOnUpdate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    }),
                    new Policy.ExecuteOnInvalidate(() =>
                    {
                        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, _multipliers.ResetCached, this));
                    })
                )
            );
            // Only the cache is dropped here; AvailableModes or GetModeByType rebuild it on their
            // next call.
            root.Policies.Add(DataRoot.CreatePolicyPath(CURRENT_EVENT_PATH, BATTLE_EVENT_PATH, MODES_PATH), new Policy(
                    new Policy.ExecuteOnCreate(() =>
                    {
                        _cachedModes = null;
                    }),
                    new Policy.ExecuteOnUpdate(() =>
                    {
                        _cachedModes = null;
                    }),
                    new Policy.ExecuteOnInvalidate(() =>
                    {
                        _cachedModes = null;
                    })
                )
            );
            // The milestones cache depends on both the tier definitions and the hero's collected
            // tiers, so both paths clear it.
            root.Policies.Add(DataRoot.CreatePolicyPath(CURRENT_EVENT_PATH, BATTLE_EVENT_PATH, MILESTONES_TIERS), new Policy(
                    new Policy.ExecuteOnCreate(RefreshMilestones),
                    new Policy.ExecuteOnUpdate(RefreshMilestones),
                    new Policy.ExecuteOnInvalidate(RefreshMilestones)
                )
            );
            root.Policies.Add(DataRoot.CreatePolicyPath(HERO_MILESTONES_COLLECTED_TIERS), new Policy(
                    new Policy.ExecuteOnCreate(RefreshMilestones),
                    new Policy.ExecuteOnUpdate(RefreshMilestones),
                    new Policy.ExecuteOnInvalidate(RefreshMilestones)
                )
            );
            // Only creation of the winner node is watched; later updates to it raise nothing.
            root.Policies.Add(DataRoot.CreatePolicyPath(EVENT_GUILD_RANK_WINNER), new Policy(
                    new Policy.ExecuteOnCreate(RefreshGuildRankingWinnerBanner)
                )
            );

            // Handles are opened after all policies are registered; each getter reads through them
            // at call time rather than copying values here.
            _entity = new InterEntity(false, "data", CURRENT_EVENT_PATH, BATTLE_EVENT_PATH);
            _modesRoot = new InterEntity(false, "data", CURRENT_EVENT_PATH, BATTLE_EVENT_PATH, MODES_PATH);
            _multipliers = new BattleEventMultipliers();
            _milestonesRoot = new InterEntity(false, "data", CURRENT_EVENT_PATH, BATTLE_EVENT_PATH, MILESTONES_TIERS);
            _heroCollectedTiers = new InterEntity(false, "data", HERO_MILESTONES_COLLECTED_TIERS);
            _eventGuildRankingWinner = new InterEntity(false, "data", EVENT_GUILD_RANK_WINNER);
            _eventNotifications = new InterEntity(false, "data", CURRENT_EVENT_PATH, EVENT_NOTIFICATIONS);
        }

        private void RefreshGuildRankingWinnerBanner()
        {
            // The event is raised on the next frame, not inside the policy callback.
            GameMaster.Events.RiseNextFrame(GameEventType.BattleEventWinningGuildChange);
        }

        private void RefreshMilestones()
        {
            _cachedMilestones = null;
        }

        private void UpdateNotifications()
        {
            // Without a valid notifications node nothing is cancelled or scheduled, so
            // notifications from an earlier schedule stay in place.
            if (_eventNotifications == null || !_eventNotifications.IsValid)
            {
                return;
            }

            // Every event timer slot is cancelled first, so slots used by a previous schedule
            // never linger when the new list is shorter.
            for (int i = 0; i < NotificationManager.GetEventTimerCount(); i++)
            {
                NotificationManager.CancelNotification(NotificationManager.GetEventTimerType(i));
            }

            // Notification i is paired with timer slot i; a skipped entry still uses up its index,
            // so if notification 0 has expired, notification 1 goes to slot 1 and slot 0 stays
            // empty.
            List<EventNotification> notifications = _eventNotifications.GetMyChildren<EventNotification>(x => new EventNotification(x));
            for (int i = 0; i < notifications.Count; i++)
            {
                EventNotification notification = notifications[i];
                // SecondsLeft is truncated to int, so 0.9 seconds becomes 0 and the entry is
                // skipped.
                int secondsLeft = (int) notification.SecondsLeft;
                if (secondsLeft <= 0)
                {
                    continue;
                }

                TimerType timerType = NotificationManager.GetEventTimerType(i);
                // The slot's timer type selects the notification type from NotificationSettings,
                // and the message is set on that type before the timer is scheduled.
                NotificationManager.NotificationType type = NotificationSettings.NotificationTypes[timerType];
                NotificationManager.SetNotificationMessage(type, notification.Message);
                NotificationManager.ScheduleNotification(timerType, (int) notification.SecondsLeft);
                GLog.Info($"Scheduled Battle Event notification in {secondsLeft} seconds with message '{notification.Message}'");
            }
        }

        /// <summary>
        /// Rebuilds the start and end timers of the event location mode from the current data; each
        /// timer raises its game event on the next frame when it fires.
        /// </summary>
        public void UpdateTimers()
        {
            GLog.Info("BATTLE EVENT: Timers updated");
            // Both timers are removed first, so a missing event or location mode leaves no timer
            // running.
            Timer.RemoveTimer(TimerType.EventBattleLocationStarted);
            Timer.RemoveTimer(TimerType.EventBattleLocationFinished);
            if (!IsBattleEventReceived())
            {
                return;
            }

            // includeNotActive is true so a location that is not unlocked yet still gets its start
            // timer.
            SingleEventMode eventLocation = GetModeByType(EventMode.EventLocation, true);
            if (eventLocation == null)
            {
                return;
            }

            int timeTillStart = eventLocation.SecondsLeftToStart();
            // A value of zero or below adds no timer; the end timer is checked separately, so a
            // location already under way still gets one.
            if (timeTillStart > 0)
            {
                Timer.AddOrUpdateTimer(TimerType.EventBattleLocationStarted, timeTillStart, () =>
                {
                    GameMaster.Events.RiseNextFrame(GameEventType.EventBattleLocationStarted);
                });

                GLog.Info($"BATTLE EVENT: Timer till start updated: {timeTillStart}");
            }

            int timeTillEnd = eventLocation.SecondsLeftToEnd();
            if (timeTillEnd > 0)
            {
                Timer.AddOrUpdateTimer(TimerType.EventBattleLocationFinished, timeTillEnd, () =>
                {
                    GameMaster.Events.RiseNextFrame(GameEventType.EventBattleLocationEnded);
                });

                GLog.Info($"BATTLE EVENT: Timer till end updated: {timeTillEnd}");
            }
        }

        /// <summary>
        /// Builds or reuses the mode cache and returns the modes as a list.
        /// </summary>
        public List<SingleEventMode> AvailableModes
        {
            get
            {
                if (_cachedModes != null)
                {
                    // Later calls return a new list built from the dictionary values, so callers
                    // can change it without touching the cache.
                    return new List<SingleEventMode>(_cachedModes.Values);
                }

                _cachedModes = new Dictionary<EventMode, SingleEventMode>();
                // Each child of the modes node is wrapped together with its key converted to a
                // string; the first call returns this list itself.
                List<SingleEventMode> modes = _modesRoot.GetMyChildrenWithKeys<SingleEventMode>((entity, o) => new SingleEventMode(entity, o.ConvertToObject<string>()));
                foreach (SingleEventMode mode in modes)
                {
                    // One entry per ModeType: if two children share a type, the later one replaces
                    // the earlier in the cache, though the first call's returned list still holds
                    // both.
                    _cachedModes[mode.ModeType] = mode;
                }

                return modes;
            }
        }

        public BattleEventMultipliers EventMultipliers => _multipliers;

        /// <summary>
        /// Start and end are compared against Timer.Timestamp() by IsEventAvailable and
        /// GetSecondsLeftToEnd, so they must use the same unit.
        /// </summary>
        public double EventStartTimestamp => _entity.Value<double>(false, "start");

        public double EventEndTimestamp => _entity.Value<double>(false, "end");

        public int TopBarGraphicId => _entity.Value<int>(false, "topbar_img");

        private int IconBadgeGraphicId => _entity.Value<int>(false, "badge_img");

        public int CraftTabId => _entity.Value<int>(false, "craft_tab");

        private double CraftStartTimestamp => _entity.Value<double>(false, "craft_start");

        private double CraftEndTimestamp => _entity.Value<double>(false, "craft_end");

        /// <summary>
        /// Read from the value stored directly at the winner node, with no sub-key.
        /// </summary>
        public int EventGuildRankingWinnerID => _eventGuildRankingWinner.Value<int>(false);

        public SubeventType TargetSubevent
        {
            get
            {
                // An empty or missing place maps to Unknown without consulting ServerDictionary.
                string subEventName = _entity.Value<string>(false, "subevent_place");
                if (string.IsNullOrEmpty(subEventName))
                {
                    return SubeventType.Unknown;
                }

                return ServerDictionary.GetSubeventType(subEventName);
            }
        }

        /// <summary>
        /// Pairs tier i of the event's definitions with entry i of the hero's collected list to
        /// build one milestone per tier, in tier order.
        /// </summary>
        public List<BattleEventMilestone> BattleEventMilestones
        {
            get
            {
                if (_cachedMilestones != null)
                {
                    return _cachedMilestones;
                }

                List<MilestonesTier> tiers = _milestonesRoot.GetMyChildren(x => new MilestonesTier(x));
                List<int> collectedTiers = _heroCollectedTiers.GetMyChildren(x => x.Value<int>());

                // A shorter collected list is padded with zeros so every tier has a flag: 3 tiers
                // and collected [1, 0] become [1, 0, 0], giving tier 0 claimed and tiers 1 and 2
                // unclaimed. Extra entries in a longer collected list are ignored.
                if (tiers.Count > collectedTiers.Count)
                {
                    GLog.Error("Tiers list is longer than collected tiers list (backend error)");
                    collectedTiers.AddRange(Enumerable.Repeat(0, tiers.Count - collectedTiers.Count));
                }

                List<BattleEventMilestone> milestones = new List<BattleEventMilestone>();
                for (int itemIndex = 0; itemIndex < tiers.Count; itemIndex++)
                {
                    MilestonesTier tier = tiers[itemIndex];
                    // Entries with ItemId 0 are dropped from requirements and rewards; the
                    // remaining ids become dictionary keys, so a tier that lists the same nonzero
                    // id twice makes ToDictionary throw.
                    BattleEventMilestone battleEventMilestone = new BattleEventMilestone
                    {
                        Inedx = itemIndex,
                        IsClaimed = collectedTiers[itemIndex] == 1,
                        RequiredItems = tier.RequireItems
                                            .Where(x => x.ItemId != 0)
                                            .ToDictionary(x => x.ItemId, x => x.Count),
                        Rewards = tier.Rewards
                                       .Where(x => x.ItemId != 0)
                                       .ToDictionary(x => x.ItemId, x => x.Count),
                    };
                    milestones.Add(battleEventMilestone);
                }

                // The cached list itself is handed to callers, not a copy.
                _cachedMilestones = milestones;
                return milestones;
            }
        }

        /// <summary>
        /// True when some milestone is unclaimed and CanBeClaimed reports it ready; an empty list
        /// gives false.
        /// </summary>
        public bool HasMilestonesToCollect()
        {
            List<BattleEventMilestone> milestones = BattleEventMilestones;
            return milestones.Any(x => !x.IsClaimed && x.CanBeClaimed());
        }

        /// <summary>
        /// One flag per milestone in tier order: true when it is already claimed or can be claimed
        /// now.
        /// </summary>
        public bool[] GetMilestonesClaimableState()
        {
            List<BattleEventMilestone> milestones = BattleEventMilestones;
            return milestones.Select(x => x.IsClaimed || x.CanBeClaimed()).ToArray();
        }

        public bool IsBattleEventReceived()
        {
            return _entity.IsValid;
        }

        /// <summary>
        /// The world event and the hero's event flag must both be active and the subevent received;
        /// the timestamps are exclusive bounds, so a now equal to start or end counts as
        /// unavailable.
        /// </summary>
        public bool IsEventAvailable()
        {
            if (!GameMaster.World.EventNew.IsActive() || !GameMaster.Hero.Data.IsEventActive || !IsBattleEventReceived())
            {
                return false;
            }

            double now = Timer.Timestamp();

            return EventStartTimestamp < now && now < EventEndTimestamp;
        }

        public bool IsRankingAvailable => GameMaster.Flags.IsBattleEventRankingEnabled;

        /// <summary>
        /// Clamped to 0 once the start has passed: a start of 1000 and now of 1200 give max(0,
        /// -200) = 0, then the value is cast to int.
        /// </summary>
        public int GetSecondsLeftTillCraftStart()
        {
            return (int) Math.Max(0, CraftStartTimestamp - Timer.Timestamp());
        }

        public int GetSecondsLeftTillCraftEnd()
        {
            return (int) Math.Max(0, CraftEndTimestamp - Timer.Timestamp());
        }

        /// <summary>
        /// True only before the craft window opens.
        /// </summary>
        public bool IsCraftTimerEnabled()
        {
            return GetSecondsLeftTillCraftStart() > 0;
        }

        /// <summary>
        /// Needs a positive craft tab id and now inside the craft window: the start already passed,
        /// so 0 seconds remain to it, and the end still ahead.
        /// </summary>
        public bool IsCraftButtonProviderActive()
        {
            return CraftTabId > 0 && GetSecondsLeftTillCraftStart() <= 0 && GetSecondsLeftTillCraftEnd() > 0;
        }

        /// <summary>
        /// A null or empty list gives false; otherwise it is true as soon as one mode reports
        /// IsUnlocked.
        /// </summary>
        public bool IsAnyGameModeCurrentlyAvailable()
        {
            List<SingleEventMode> modes = AvailableModes;
            if (modes == null || modes.Count <= 0)
            {
                return false;
            }

            for (int i = 0, count = modes.Count; i < count; i++)
            {
                if (modes[i].IsUnlocked())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty list counts as all finished and gives true; only a null list gives false.
        /// </summary>
        public bool HasAllGameModesFinished()
        {
            List<SingleEventMode> modes = AvailableModes;
            if (modes == null)
            {
                return false;
            }

            for (int i = 0, count = modes.Count; i < count; i++)
            {
                if (!modes[i].IsFinished)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// While some mode is unlocked, the longest remaining unlocked mode decides; otherwise the
        /// event's own end timestamp is used, clamped at 0.
        /// </summary>
        public int GetSecondsLeftToEnd()
        {
            if (IsAnyGameModeCurrentlyAvailable())
            {
                return GetSecondsLeftToEndOfTheLongestMode();
            }

            return (int) Math.Max(0, EventEndTimestamp - Timer.Timestamp());
        }

        /// <summary>
        /// Maximum over unlocked modes only, starting from 0: unlocked modes ending in 50 and 400
        /// seconds plus a locked one ending in 900 give 400.
        /// </summary>
        public int GetSecondsLeftToEndOfTheLongestMode()
        {
            List<SingleEventMode> modes = AvailableModes;
            if (modes == null || modes.Count <= 0)
            {
                return 0;
            }

            int secondsLeft = 0;
            for (int i = 0, count = modes.Count; i < count; i++)
            {
                if (!modes[i].IsUnlocked())
                {
                    continue;
                }

                secondsLeft = Math.Max(secondsLeft, modes[i].SecondsLeftToEnd());
            }

            return secondsLeft;
        }

        /// <summary>
        /// Returns 0 as soon as any mode has started; otherwise the smallest SecondsLeftToStart.
        /// The first mode seeds the minimum, because a start value of 0 would always win: starts in
        /// 300 and 120 seconds give 120.
        /// </summary>
        public int GetSecondsLeftTillFirstModeBegin()
        {
            List<SingleEventMode> modes = AvailableModes;
            if (modes == null || modes.Count <= 0)
            {
                return 0;
            }

            int secondsLeft = 0;
            for (int i = 0, count = modes.Count; i < count; i++)
            {
                if (modes[i].HaveStarted)
                {
                    return 0;
                }

                if (i == 0)
                {
                    secondsLeft = modes[i].SecondsLeftToStart();
                }

                secondsLeft = Math.Min(secondsLeft, modes[i].SecondsLeftToStart());
            }

            return secondsLeft;
        }

        /// <summary>
        /// A graphic id of 0 or below means none and yields null without any resource lookup.
        /// </summary>
        public Tornelia.Stone.Resources.AssetBundleInfo GetIconBadgeInfo()
        {
            if (IconBadgeGraphicId <= 0)
            {
                return null;
            }

            return GameMaster.Resources.GetAssetBundleInfo(IconBadgeGraphicId);
        }

        public Tornelia.Stone.Resources.AssetBundleInfo GetTopBarInfo()
        {
            if (TopBarGraphicId <= 0)
            {
                return null;
            }

            return GameMaster.Resources.GetAssetBundleInfo(TopBarGraphicId);
        }

        /// <summary>
        /// Returns the location only while its mode is unlocked, since GetModeByType is called
        /// without includeNotActive.
        /// </summary>
        public BattleLocation TryGetEventLocation()
        {
            SingleEventMode eventLocation = GetModeByType(EventMode.EventLocation);
            return eventLocation != null ? eventLocation.GetEventLocation() : null;
        }

        /// <summary>
        /// The bosses of the event's Bosses mode; null while that mode is not active.
        /// </summary>
        public Bosses GetBosses()
        {
            SingleEventMode bossesMode = GetModeByType(EventMode.Bosses);
            return bossesMode != null ? bossesMode.GetBosses() : null;
        }

        /// <summary>
        /// Looks a mode up in the cache, which reading AvailableModes fills when it is empty; the
        /// list that read returns is discarded. A missing type gives null, and unless
        /// includeNotActive is set, a mode that is not unlocked gives null too.
        /// </summary>
        public SingleEventMode GetModeByType(EventMode mode, bool includeNotActive = false)
        {
            if (_cachedModes == null)
            {
                List<SingleEventMode> eventModes = AvailableModes;
            }

            if (_cachedModes == null)
            {
                GLog.Warning($"{nameof(_cachedModes)} shouldn't be null no more");
                return null;
            }

            if (!_cachedModes.TryGetValue(mode, out SingleEventMode result))
            {
                return null;
            }

            return includeNotActive ? result : (result.IsUnlocked() ? result : null);
        }
    }
}
