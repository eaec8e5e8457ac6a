/*
 * Feeds the base location timer with battle event times: a start countdown before the event
 * location mode begins, and an end countdown while it runs. Each Is...Active check requires the
 * feature to be unlocked, event data received and a matching mode. The Get...Left methods look the
 * mode up again and rely on the matching check having passed.
 */
using TMPro;

namespace Questland
{
    public class QLBattleEventTimeAndRankBehaviour : QLLocationTimeAndRankBehaviour
    {
        protected override bool IsStartTimerActive()
        {
            if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BattleEvent) == false)
            {
                return false;
            }
            
            if (GameMaster.World.BattleEvent == null || GameMaster.World.BattleEvent.IsBattleEventReceived() == false)
            {
                return false;
            }
            
            // Start lookups pass true and end lookups pass false; GetSecondsLeftToStart passes the
            // same value to reach the mode this check approved.
            var mode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation, true);
            if (mode == null || mode.HaveStarted)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Relies on IsStartTimerActive having found a non-null mode.
        /// </summary>
        protected override int GetSecondsLeftToStart()
        {
            var mode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation, true);
            return mode.SecondsLeftToStart();
        }

        protected override bool IsEndTimerActive()
        {
            if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BattleEvent) == false)
            {
                return false;
            }
            
            if (GameMaster.World.BattleEvent == null || GameMaster.World.BattleEvent.IsBattleEventReceived() == false)
            {
                return false;
            }
            
            var mode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation, false);
            // The end timer runs only after the mode has started and before it finishes.
            if (mode == null || mode.IsFinished || !mode.HaveStarted)
            {
                return false;
            }
            
            return true;
        }

        protected override int GetSecondsLeftToEnd()
        {
            var mode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation, false);
            return mode.SecondsLeftToEnd();
        }
    }
}
