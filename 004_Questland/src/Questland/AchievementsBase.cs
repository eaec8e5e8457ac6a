/*
 * Shared gating and dispatch for achievement events. Each public On... method returns early when
 * UseAchievements is false, then calls a protected virtual Internal hook that platform subclasses
 * override and that does nothing here. Level and hero power remember the highest value passed, so
 * lower values are dropped. After login, OnPlayerLoggedInInternal runs on a delayed job, and
 * subclasses can call RefreshAchievements to replay current state through the same public methods
 * one second later.
 */
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public abstract class AchievementsBase : IAchievements
    {
        /// <summary>
        /// These hold the highest values accepted so far. Both start at 0, so the first
        /// non-negative report always passes.
        /// </summary>
        private int _lastLevel;
        private int _lastHeroPower;

        /// <summary>
        /// In the editor this is always true; on a device a per-platform flag decides, and any
        /// other platform gets false.
        /// </summary>
        public bool UseAchievements
        {
            get
            {
                if (UnityEngine.Application.isEditor)
                {
                    return true;
                }

                if (Device.Platform == Platform.Android)
                {
                    return GameMaster.Flags.UseAchievementsAndroid;
                }

                if (Device.Platform == Platform.iOS)
                {
                    return GameMaster.Flags.UseAchievementsIos;
                }

                return false;
            }
        }

        public void OnPlayerLoggedIn()
        {
            if (!UseAchievements)
            {
                return;
            }

            // The hook runs 5 seconds after this call, on a job created with this as its third
            // argument, not right away.
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(5, OnPlayerLoggedInInternal, this));
        }

        protected void RefreshAchievements()
        {
            if (!UseAchievements)
            {
                return;
            }

            // State is read from GameMaster when the job runs, not from stored fields. The
            // parameterless extension overloads skip level and power when the hero or its stats
            // are null.
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1, () =>
            {
                this.OnPlayerLeveledUp();
                this.OnHeroPowerChanged();
                OnJoinedGuild();
                if (GameMaster.Hero != null && QLTutorialManager.IsTutorialCompleted(TutorialType.Initial))
                {
                    OnTutorialCompleted();
                }
            }, GameMaster.Instance));
        }

        protected virtual void OnPlayerLoggedInInternal()
        {
        
        }

        public void OnPlayerLeveledUp(int level)
        {
            if (!UseAchievements)
            {
                return;
            }

            // The check is strictly greater, so an equal level still reaches the hook; this is
            // what lets RefreshAchievements resend the current level.
            if (_lastLevel > level)
            {
                return;
            }

            _lastLevel = level;

            LogDebug("OnPlayerLeveledUp to: " + level);
            OnPlayerLeveledUpInternal(level);
        }

        protected virtual void OnPlayerLeveledUpInternal(int level)
        {
        
        }

        public void OnHeroPowerChanged(int heroPower)
        {
            if (!UseAchievements)
            {
                return;
            }

            if (_lastHeroPower > heroPower)
            {
                return;
            }

            _lastHeroPower = heroPower;

            LogDebug("OnHeroPowerChanged to: " + heroPower);
            OnHeroPowerChangedInternal(heroPower);
        }

        protected virtual void OnHeroPowerChangedInternal(int heroPower)
        {
        
        }

        public void OnItemsCrafted(int totalItemsCount)
        {
            if (!UseAchievements)
            {
                return;
            }

            LogDebug("OnItemsCrafted: " + totalItemsCount);
            OnItemsCraftedInternal(totalItemsCount);
        }

        public void OnDonatedToGuild(int totalDonationsCount)
        {
            if (!UseAchievements)
            {
                return;
            }

            LogDebug("OnDonatedToGuild: " + totalDonationsCount);
            OnDonatedToGuildInternal(totalDonationsCount);
        }

        protected virtual void OnDonatedToGuildInternal(int totalDonationsCount)
        {
            
        }

        protected virtual void OnItemsCraftedInternal(int itemsCount)
        {
            
        }

        public virtual void OnJoinedGuild()
        {
            if (!UseAchievements)
            {
                return;
            }

            // Reports only while the hero is in a guild, so callers may invoke this on any
            // guild-related change.
            if (GameMaster.Hero == null || !GameMaster.Hero.IsInGuild())
            {
                return;
            }

            LogDebug("OnJoinedGuild");
            OnJoinedGuildInternal();
        }

        protected virtual void OnJoinedGuildInternal()
        {

        }

        public void OnHaircutChanged()
        {
            if (!UseAchievements)
            {
                return;
            }

            LogDebug("OnHaircutChanged");
            OnHaircutChangedInternal();
        }

        protected virtual void OnHaircutChangedInternal()
        {
            
        }

        public void OnTutorialCompleted()
        {
            if (!UseAchievements)
            {
                return;
            }

            LogDebug("OnTutorialCompleted");
            OnTutorialCompletedInternal();
        }

        public virtual void OnTutorialCompletedInternal()
        {

        }

        public void LogDebug(string text)
        {
        }

        public void Log(string text)
        {
            GLog.Info("[ACHIEVEMENTS] " + text);
        }

        public void LogWarning(string text)
        {
            GLog.Warning("[ACHIEVEMENTS] " + text);
        }

        public void LogError(string text, string description = "")
        {
            GLog.Error("[ACHIEVEMENTS] " + text, description);
        }
    }
}
