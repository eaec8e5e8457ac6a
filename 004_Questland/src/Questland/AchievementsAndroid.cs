/*
 * Turns game events into Google Play Games achievement updates on top of AchievementsBase, which
 * calls these Internal hooks only after its own gating. One-off events unlock a single achievement
 * at 100 percent, level and hero power thresholds are sent as percentage progress, and crafted and
 * donated totals are sent as step increments. Every update goes through ReportProgress or
 * SetAchievementCount. Both require an authenticated Play Games session, skip achievements that
 * are not found or are already unlocked, and log exceptions instead of rethrowing them.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Questland
{
    public class AchievementsAndroid : AchievementsBase
    {
        public override void OnTutorialCompletedInternal()
        {
            ReportProgress("ACHIEVEMENT_ID_COMPLETE_TUTORIAL", "Complete tutorial");
        }

        protected override void OnPlayerLoggedInInternal()
        {
            if (PlayGamesPlatform.Instance.IsAuthenticated())
            {
                Log("Player authenticated, loading achievements...");
                // The callback ignores the loaded result and only starts RefreshAchievements in
                // the base class, which replays the current level, power, guild and tutorial
                // state.
                PlayGamesPlatform.Instance.LoadAchievements(x => RefreshAchievements());
                return;
            }

            Log("Player NOT authenticated, skipping achievements.");
        }

        protected override void OnJoinedGuildInternal()
        {
            ReportProgress("ACHIEVEMENT_ID_JOIN_GUILD", "Join a guild");
        }


        protected override void OnHaircutChangedInternal()
        {
            ReportProgress("ACHIEVEMENT_ID_CHANGE_HAIRCUT", "Change haircut");
        }

        /// <summary>
        /// All six thresholds are sent on every call; a tier already reached gets 100, and once
        /// unlocked the IsUnlocked check in ReportProgress stops further reports for it.
        /// </summary>
        protected override void OnPlayerLeveledUpInternal(int level)
        {
            CheckLevelUpAchievement(level, 10, "ACHIEVEMENT_ID_REACH_LEVEL_10");
            CheckLevelUpAchievement(level, 20, "ACHIEVEMENT_ID_REACH_LEVEL_20");
            CheckLevelUpAchievement(level, 30, "ACHIEVEMENT_ID_REACH_LEVEL_30");
            CheckLevelUpAchievement(level, 40, "ACHIEVEMENT_ID_REACH_LEVEL_40");
            CheckLevelUpAchievement(level, 50, "ACHIEVEMENT_ID_REACH_LEVEL_50");
            CheckLevelUpAchievement(level, 65, "ACHIEVEMENT_ID_REACH_LEVEL_65");
        }

        private void CheckLevelUpAchievement(int currentLevel, int targetLevel, string id)
        {
            // The cast to float comes before the division so that partial progress is not
            // truncated to 0. Example: level 15 toward 20 gives 0.75, which becomes 75; level 25
            // gives 125, which is capped to 100.
            float progress = (float) currentLevel / targetLevel;
            progress *= 100.0f;
            progress = Mathf.Min(progress, 100.0f); // Cap at 100%
            ReportProgress(id, "Reach level " + targetLevel, progress);
        }
        /// <summary>
        /// Each tier receives the same running total, and SetAchievementCount turns it into the
        /// steps still missing for that tier.
        /// </summary>
        protected override void OnItemsCraftedInternal(int totalItemsCount)
        {
            SetCraftedItems(totalItemsCount, 100, "ACHIEVEMENT_ID_CRAFT_100");
            SetCraftedItems(totalItemsCount, 500, "ACHIEVEMENT_ID_CRAFT_500");
            SetCraftedItems(totalItemsCount, 1000, "ACHIEVEMENT_ID_CRAFT_1000");
            SetCraftedItems(totalItemsCount, 5000, "ACHIEVEMENT_ID_CRAFT_5000");
        }

        private void SetCraftedItems(int count, int targetAmount, string id)
        {
            SetAchievementCount(id, "Craft " + targetAmount + " items", count);
        }

        protected override void OnDonatedToGuildInternal(int totalDonationsCount)
        {
            SetDonatedCount(totalDonationsCount, 10, "ACHIEVEMENT_ID_DONATE_10");
            SetDonatedCount(totalDonationsCount, 50, "ACHIEVEMENT_ID_DONATE_50");
            SetDonatedCount(totalDonationsCount, 100, "ACHIEVEMENT_ID_DONATE_100");
            SetDonatedCount(totalDonationsCount, 500, "ACHIEVEMENT_ID_DONATE_500");
            SetDonatedCount(totalDonationsCount, 1000, "ACHIEVEMENT_ID_DONATE_1000");
        }

        private void SetDonatedCount(int count, int targetAmount, string id)
        {
            SetAchievementCount(id, "Donated " + targetAmount + " times", count);
        }

        protected override void OnHeroPowerChangedInternal(int heroPower)
        {
            ChecHeroPowerAchievement(heroPower, 100000, "ACHIEVEMENT_ID_HERO_POWER_100K");
            ChecHeroPowerAchievement(heroPower, 200000, "ACHIEVEMENT_ID_HERO_POWER_200K");
            ChecHeroPowerAchievement(heroPower, 300000, "ACHIEVEMENT_ID_HERO_POWER_300K");
            ChecHeroPowerAchievement(heroPower, 400000, "ACHIEVEMENT_ID_HERO_POWER_400K");
            ChecHeroPowerAchievement(heroPower, 500000, "ACHIEVEMENT_ID_HERO_POWER_500K");
            ChecHeroPowerAchievement(heroPower, 600000, "ACHIEVEMENT_ID_HERO_POWER_600K");
            ChecHeroPowerAchievement(heroPower, 700000, "ACHIEVEMENT_ID_HERO_POWER_700K");
            ChecHeroPowerAchievement(heroPower, 800000, "ACHIEVEMENT_ID_HERO_POWER_800K");
            ChecHeroPowerAchievement(heroPower, 900000, "ACHIEVEMENT_ID_HERO_POWER_900K");
            ChecHeroPowerAchievement(heroPower, 1000000, "ACHIEVEMENT_ID_HERO_POWER_1M");
        }

        /// <summary>
        /// Uses the same percentage scheme as CheckLevelUpAchievement: power 250000 toward 300000
        /// gives about 83.3, and power 1200000 toward 1000000 is capped at 100.
        /// </summary>
        private void ChecHeroPowerAchievement(int currentPower, int targetPower, string id)
        {
            float progress = (float) currentPower / targetPower;
            progress *= 100.0f;
            progress = Mathf.Min(progress, 100.0f); // Cap at 100%
            ReportProgress(id, "Achieve hero power " + targetPower, progress);
        }

        /// <summary>
        /// Treats number as an absolute total and sends only the difference from the steps the
        /// service already holds. Example: a total of 120 with 100 current steps increments by 20.
        /// A total at or below the current steps sends nothing, so repeated or lower totals are not
        /// counted twice.
        /// </summary>
        private void SetAchievementCount(string id, string name, int number)
        {
            try
            {
                if (PlayGamesPlatform.Instance.IsAuthenticated())
                {
                    Achievement achievement = PlayGamesPlatform.Instance.GetAchievement(id);
                    if (achievement == null || achievement.IsUnlocked)
                        return;

                    int stepsToAdd = number - achievement.CurrentSteps;
                    if (stepsToAdd <= 0)
                        return;

                    PlayGamesPlatform.Instance.IncrementAchievement(id, stepsToAdd, success =>
                    {
                        LogDebug("Incremented achievement '" + name + "' by: " + number + "; Success: " + success);
                    });
                }
            }
            catch (Exception e)
            {
                LogError("Exception while unlocking achievement", e.ToString());
            }
        }

        /// <summary>
        /// The default of 100 unlocks the achievement outright; the one-off events rely on this by
        /// leaving progress out.
        /// </summary>
        private void ReportProgress(string id, string name, float progress = 100f)
        {
            try
            {
                if (PlayGamesPlatform.Instance.IsAuthenticated())
                {
                    Achievement achievement = PlayGamesPlatform.Instance.GetAchievement(id);
                    if (achievement == null || achievement.IsUnlocked)
                        return;

                    PlayGamesPlatform.Instance.ReportProgress(id, progress, success =>
                    {
                        LogDebug("Unlock achievement '" + name + "'; Success: " + success);
                    });
                }
            }
            catch (Exception e)
            {
                LogError("Exception while unlocking achievement", e.ToString());
            }
        }
    }
}
