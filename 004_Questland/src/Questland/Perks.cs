/*
 * Describes one perk track (VIP status, guild level or fame level) read from a data entity. It
 * holds cumulative point thresholds per level, per-level rewards and a list of Perk entries.
 * Current experience comes from hero stats or the player's guild, depending on the track type.
 * CurrentLevel, Progress and ExperienceToNextLevel compare that experience against the thresholds,
 * with level n using index n-1. Every list property re-reads the entity on each access.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;

namespace Questland
{
    public class Perks : InfoEntityData
    {
        public const string VIP_STATUS = "vip_status";
        public const string GUILD_PERKS = "guild_level";
        public const string FAME_LEVEL = "fame_level";
        
        /// <summary>
        /// One of the three constants; it selects the experience source in GetCurrentExperience.
        /// </summary>
        private readonly string _type;

        public Perks(DataEntity.InterEntity entity, string type)
            : base(entity)
        {
            _type = type;
        }

        public string Type => _type;

        public int PossibleLevels
        {
            get
            {
                var reqPoints = RequiredPoints;

                return reqPoints?.Count ?? 0;
            }
        }

        /// <summary>
        /// Cumulative thresholds, read in order by CurrentLevel and Progress, which stop at the
        /// first threshold not yet met. Null when "req_points" is missing.
        /// </summary>
        public List<int> RequiredPoints
        {
            get
            {
                var entity = new DataEntity.InterEntity(Entity, false, "req_points");

                if (!entity.IsValid)
                    return null;

                var requirements = entity.GetMyChildren(freeEntity => freeEntity.Value<int>());

                return requirements;
            }
        }

        public List<RewardInfo> Rewards
        {
            get
            {
                var entity = new DataEntity.InterEntity(Entity, false, "rewards");

                if (!entity.IsValid)
                    return null;

                var rewards = entity.GetMyChildren(freeEntity => new RewardInfo(freeEntity));

                return rewards;
            }
        }

        public List<Perk> PerksList
        {
            get
            {
                var entity = new DataEntity.InterEntity(Entity, false, "perks");

                if (!entity.IsValid)
                    return null;

                var perks = entity.GetMyChildren(freeEntity => new Perk(freeEntity));

                return perks;
            }
        }

        public RewardInfo GetRewardForPerkLevel(int level)
        {
            var rewards = Rewards; 

            // Level 0 or below gives the first reward; a level past the end gives null.
            var levelIndex = Math.Max(0, level - 1);
            if (rewards == null || rewards.Count <= levelIndex)
                return null;

            return rewards[levelIndex];
        }

        public int ReqPointsForLevel(int level)
        {
            var reqPoints = RequiredPoints;

            var levelIndex = Math.Max(0, level - 1);
            // An out-of-range level logs a warning and returns 0.
            if (reqPoints == null || reqPoints.Count <= levelIndex)
            {
                GLog.Warning("Cant get required points for requested level",
                    "Requested level: " + level + " in Perks type: " + _type);
                return 0;
            }

            return reqPoints[levelIndex];
        }

        /// <summary>
        /// Counts thresholds met from the start and stops at the first unmet one. With [0, 100,
        /// 300], 150 experience gives level 2 and 300 gives level 3. When the first threshold is 0,
        /// any non-negative experience is at least level 1.
        /// </summary>
        public int CurrentLevel()
        {
            var currentExp = GetCurrentExperience();

            var reqPoints = RequiredPoints;
            if (reqPoints == null) return 0;

            var level = 0;
            for (int i = 0, count = reqPoints.Count; i < count; i++)
            {
                var reqExp = reqPoints[i];

                if (currentExp < reqExp)
                {
                    break;
                }

                level++;
            }

            return level;
        }

        /// <summary>
        /// Returns the cumulative threshold for the target level; [0,100,300] with target 3 gives
        /// 300, and a target past the last level gives the last threshold.
        /// </summary>
        public int GetTotalExpToLevel(int targetLevel)
        {
            int expToLevelTotal = 0;

            // A targetLevel of 0 or below skips the loop and returns 0.
            for (int i = 1, count = PossibleLevels; i <= targetLevel && i <= count; i++)
            {
                expToLevelTotal = ReqPointsForLevel(i);
            }

            return expToLevelTotal;
        }

        public bool IsMaxLevelReached()
        {
            // True once every threshold has been met.
            return CurrentLevel() >= PossibleLevels;
        }

        public float Progress()
        {
            int currentToNext, expToNext;
            return Progress(out currentToNext, out expToNext);
        }

        public float Progress(out int currentToNextLevelExp, out int expToNextLevel)
        {
            var currentExp = GetCurrentExperience();
            var reqPoints = RequiredPoints;
            
            // Fewer than two thresholds, or experience at or beyond the last one, reports full
            // progress with both outputs set to 0.
            if (reqPoints == null || reqPoints.Count <= 1 || currentExp >= reqPoints[reqPoints.Count - 1])
            {
                currentToNextLevelExp = 0;
                expToNextLevel = 0;
                return 1.0f;
            }

            for (int i = 0, count = reqPoints.Count; i < count; i++)
            {
                // The band below the first threshold starts at 0.
                var beforeExp = (i == 0) ? 0 : reqPoints[i - 1];
                var reqExp = reqPoints[i];

                if (currentExp < reqExp)
                {
                    currentToNextLevelExp = currentExp - beforeExp;
                    expToNextLevel = reqExp - beforeExp;

                    // Returns the fraction of the current band. With [0, 100, 300] and 150
                    // experience, the band is 100..300, so the outputs are 50 and 200 and the
                    // result is 0.25.
                    return (float) currentToNextLevelExp/(float) expToNextLevel;
                }
            }

            // Reached only when no threshold exceeds the experience despite the check above.
            currentToNextLevelExp = 0;
            expToNextLevel = 0;
            return 1.0f;
        }

        public int ExperienceToNextLevel()
        {
            var level = CurrentLevel();
            if (level >= PossibleLevels) return 0;

            var exp = GetCurrentExperience();

            // The next level's threshold. With [0, 100, 300] and 150 experience, the level is 2,
            // ReqPointsForLevel(3) is 300, and 150 is returned.
            var reqExp = ReqPointsForLevel(level + 1);

            return Math.Max(0, reqExp - exp);
        }

        public int GetCurrentExperience()
        {
            switch (_type)
            {
                case VIP_STATUS:
                    return GameMaster.Hero.Stats.PremiumPurchased;
                case FAME_LEVEL:
                    return GameMaster.Hero.Stats.FamePoints;
                case GUILD_PERKS:
                    // Guild experience is 0 when the Guilds service cannot be resolved or the
                    // player has no guild.
                    var guilds = Di.Resolve<Guilds>();
                    if (guilds == null) return 0;
                    var guild = guilds.GetMyGuild();
                    if (guild == null) return 0;
                    return guild.Expirence;
                default:
                    // Any other track type logs a warning and counts as 0 experience.
                    GLog.Warning("Can't get experience from perks of type: " + _type);
                    return 0;
            }
        }

        public float GetCurrentValue(string perkType)
        {
            var perk = GetPerkByType(perkType);

            if (perk == null)
                return 0.0f;

            // Current level 0 still reads the first value, because ValueForLevel clamps it. A
            // missing perk gives 0.
            var perkIndex = CurrentLevel();

            return perk.ValueForLevel(perkIndex);
        }

        public Perk GetPerkByType(string perkType)
        {
            var perksList = PerksList;

            if (perksList == null || perksList.Count <= 0)
                return null;

            for (int i = 0, count = perksList.Count; i < count; i++)
            {
                var perk = perksList[i];

                // Returns the first perk whose kind equals perkType.
                if (perk.Type == perkType)
                    return perk;
            }

            return null;
        }

        public int GetCurrentValueAsInt(string perkType)
        {
            var currentValue = GetCurrentValue(perkType);
            return GMath.Round(currentValue);
        }

        public bool IsSkipForwardEnabled()
        {
            var currentDayValue = GetCurrentValueAsInt(Perk.VIP_STATUS_SKIP_ENABLED);
            // Enabled when the rounded skip value at the current level is positive.
            var enabled = currentDayValue > 0;
            return enabled;
        }

        public int GetSkipForwardReqVipLevel()
        {
            var skipValuePerk = GetPerkByType(Perk.VIP_STATUS_SKIP_ENABLED);
            // Finds the lowest level from 1 to MaxLevel whose skip value is positive; values [0,
            // 0, 1] give 3. Returns 0 if no level has one.
            for (int i = 1, count = skipValuePerk.MaxLevel; i <= count; i++)
            {
                var dailyBonusForLevel = skipValuePerk.ValueForLevel(i);
                if (dailyBonusForLevel > 0)
                {
                    return i;
                }
            }

            return 0;
        }
    }
}
