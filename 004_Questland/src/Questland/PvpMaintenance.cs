/*
 * Tracks PvP arena maintenance from server timestamps and schedules client timers around it.
 * IsMaintenanceNow checks the current time against two windows: the maintenance window and the
 * rewards-giving window. StartIn, EndIn, SecondsLeftToRewardsGiving and IsLocked turn those
 * windows into countdowns. SetupTimers must run after Data is filled. It registers three timers
 * whose callbacks re-request maintenance data, raise start and end events and switch screens.
 * IsLocked and EndIn only report useful values while those timers exist.
 */
using System;
using Tornelia.Stone.Network;

namespace Questland
{
    public class PvpMaintenance : DataObject<PvpMaintenanceData>
    {
        public bool IsMaintenanceNow
        {
            get
            {
                // Both bounds are strict, so at exactly a start or end timestamp this window does
                // not count; the result is true if either window contains the current time.
                return (Data.StartInTimestamp < Timer.Timestamp() && Timer.Timestamp() < Data.EndInTimestamp) ||
                       (Data.RewardsGivingStartInTimestamp < Timer.Timestamp() &&
                        Data.RewardsGivingEndsInTimestamp > Timer.Timestamp());
            }
        }

        /// <summary>
        /// True only in the last LockTime seconds before the scheduled-maintenance timer fires: 299
        /// seconds left gives true, 300 gives false, and no timer gives false.
        /// </summary>
        public bool IsLocked => Timer.HasTimer(TimerType.ScheduledArenaMaintenance) &&
                                Timer.GetSecondsLeft(TimerType.ScheduledArenaMaintenance) < LockTime;
        
        public int StartIn
        {
            get
            {
                // Clamped at 0 so a start time already passed reads as zero rather than negative;
                // the cast truncates fractional seconds.
                return (int) Math.Max(0, Data.StartInTimestamp - Timer.Timestamp());
            }
        }
        
        public int EndIn
        {
            get
            {
                if (!Timer.HasTimer(TimerType.ArenaMaintenanceEnds))
                {
                    // -1 means no end timer is registered, either before SetupTimers runs or after
                    // the end callback below removed it.
                    return -1;
                }
                
                return Timer.GetSecondsLeft(TimerType.ArenaMaintenanceEnds);
            }
        }

        public int SecondsLeftToRewardsGiving
        {
            get { return (int) Math.Max(0, Data.RewardsGivingStartInTimestamp - Timer.Timestamp()); }
        }

        /// <summary>
        /// Length of the lock period in seconds used by IsLocked.
        /// </summary>
        public int LockTime => 300;

        public void SetupTimers()
        {
            // Fires after the smaller of the rewards-giving end delay and the maintenance end
            // delay, so whichever window closes first ends the maintenance state.
            Timer.AddOrUpdateTimer(TimerType.ArenaMaintenanceEnds,
                UnityEngine.Mathf.Min(Data.RewardsGivingEndIn, Data.EndsIn),
                () =>
                {
                    GameMaster.Network.SendRequest(new PvpGetMaintenanceRequest());
                    
                    // The timer removes itself in its own callback, so from then on HasTimer is
                    // false and EndIn returns -1.
                    Timer.RemoveTimer(TimerType.ArenaMaintenanceEnds);
                    GameMaster.Events.Rise(GameEventType.ArenaMaintenanceEnded);
                    
                    // when user left arena while maintenance was in progress
                    if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.ArenaMaintenance)
                    {
                        // Sends the player from the maintenance screen back to the league screen.
                        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.League);
                    }
                });

            // Fires at the earlier of maintenance start and rewards-giving start; while this timer
            // exists, IsLocked can become true.
            Timer.AddOrUpdateTimer(TimerType.ScheduledArenaMaintenance,
                UnityEngine.Mathf.Min(Data.StartIn, Data.RewardsGivingStartIn),
                () =>
                {
                    GameMaster.Network.SendRequest(new PvpGetMaintenanceRequest());
                    
                    Timer.RemoveTimer(TimerType.ScheduledArenaMaintenance);
                    GameMaster.Events.Rise(GameEventType.ArenaMaintenanceStarted);

                    // Only the league, league preview and winstreak screens are redirected to the
                    // maintenance screen; any other screen stays as it is.
                    if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.League ||
                        GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.LeaguePreview ||
                        GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PvpWinstreakScreen)
                    {
                        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ArenaMaintenance);
                    }
                });

            // Scheduled 3,600 seconds before maintenance starts to refresh the data from the
            // server; for example, StartIn 5400 gives a delay of 1800.
            Timer.AddOrUpdateTimer(TimerType.ArenaReloadIn1Hour, Data.StartIn - 3_600,
                () =>
                {
                    Timer.RemoveTimer(TimerType.ArenaReloadIn1Hour);
                    GameMaster.Network.SendRequest(new PvpGetMaintenanceRequest());
                });
        }
    }
}
