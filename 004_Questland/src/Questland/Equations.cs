/*
 * Static balance formulas: gold accrued in the bank since the last collect, hero level and orb
 * upgrade costs, gear stats scaled by item level and boost, renew-token refunds, orb enhancement
 * progress and reforge points. Most of them read tuning values from GameMaster.World.Config, so
 * the world config must be loaded before they run. The four public stat queries all route through
 * GetItemStat and differ only in the level or boost they pass. The enhancement methods share one
 * per-quality points table, and their loops treat the entry at index n as the points needed to go
 * from level n-1 to n.
 */
using UnityEngine;
using System.Collections.Generic;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    ///  Mathematical formulas
    /// </summary>
    public class Equations
    {
        /// <summary>
        /// Upper bound for orb enhance levels in the enhancement methods; OrbUpgradePrice also uses
        /// it as its per-level coefficient.
        /// </summary>
        public const int MAX_ORBS_ENHANCE_LEVEL = 10;

        public static int GoldToCollect(int capacity, int income)
        {
            // Income is per hour, so dividing by 3600 gives a per-second rate; the accrued amount
            // is capped at capacity, then floored. Example: income 7200 over 90 seconds gives 180,
            // which a capacity of 100 cuts to 100.
            return (int) Mathf.Floor(Mathf.Min(capacity, GameMaster.World.Bank.SecondsFromLastCollect() * (income / 3600.0f)));
        }

        public static int GetNextLevelCost(int level)
        {
            // Power curve plus a linear term. Example: level 10 gives 10^3.1/120 ≈ 10.49 plus
            // 1500, about 1510.
            return GMath.Round((Mathf.Pow(level, 3.10f)/120) + (150 * level));
        }

        /// <summary>
        /// Takes the base stat plus one increment per level above 1, then scales it by the boost
        /// modifier; a null item logs an error and yields 0.
        /// </summary>
        private static int GetItemStat(GearItem.StatType type, GearItem item, int itemLevel, int boostLevel)
        {
            if (item == null)
            {
                Log.Message(MessageType.Error, "item is null");
                return 0;
            }

            // Example: base 100, increment 5 and itemLevel 3 give 110; a boost modifier of 1.2
            // then gives 132.
            var itemLevelStat = item.GetBaseStat(type) + item.GetStatIncrement(type) * (itemLevel - 1);
            var boostLimit = GameMaster.World.Config.GetBoostLimit(item.Quality);
            // This check reads the item's own BoostLevel rather than the boostLevel argument. Once
            // the item is at its quality's boost limit, the limit's modifier is applied, even for
            // "next boost" queries.
            if (item.BoostLevel >= boostLimit)
            {
                return GMath.Round(itemLevelStat * ItemBoostModifier(boostLimit));
            }

            return GMath.Round(itemLevelStat * ItemBoostModifier(boostLevel));
        }

        public static int GetNextBoostLevelItemStat(GearItem.StatType type, GearItem item)
        {
            return GetItemStat(type, item, item.Level, item.BoostLevel + 1);
        }

        public static int GetMoreBoostLevelItemStat(GearItem.StatType type, GearItem item, int moreBoostLevel)
        {
            // moreBoostLevel is added as is; a total of zero or less gives a modifier of 1.0.
            return GetItemStat(type, item, item.Level, item.BoostLevel + moreBoostLevel);
        }

        public static int GetNextItemLevelItemStat(GearItem.StatType type, GearItem item)
        {
            return GetItemStat(type, item, item.Level + 1, item.BoostLevel);
        }

        public static int GetCurrentItemStat(GearItem.StatType type, GearItem item)
        {
            return GetItemStat(type, item, item.Level, item.BoostLevel);
        }
   
        /// <summary>
        /// Each boost level adds ItemStrongerPerBoostLevel to a base of 1; with a config value of
        /// 0.05, boost 4 gives 1.2. Zero or negative levels return exactly 1.0.
        /// </summary>
        public static float ItemBoostModifier(int boostLevel)
        {
            if (boostLevel <= 0)
            {
                return 1.0f;
            }
            return (float) (1f + GameMaster.World.Config.ItemStrongerPerBoostLevel * boostLevel);
        }
    
        /// <summary>
        /// Returns the amount of Titanium received for cancelling item upgrade
        /// </summary>
        /// <param name="itemToDivide"></param>
        /// <param name="renewCurrency"></param>
        /// <returns></returns>
        public static int ReceivedTitaniumAmountFromRenew(GearItem itemToDivide, GearItem renewCurrency)
        {
            // Only the two renew token effects are accepted; any other item logs a warning and
            // refunds nothing.
            if (renewCurrency.Effect != GearItem.ItemEffect.RenewTokenLesser && renewCurrency.Effect != GearItem.ItemEffect.RenewTokenSuperior)
            {
                Log.Message(MessageType.Warning, "renew currency has bad effect type");
                return 0;
            }

            // EffectValue is read as a percentage of the currency loaded into the item: 400 loaded
            // with a token value of 50 refunds 200.
            return GMath.Round(itemToDivide.UpgradeCurrencyLoaded * (renewCurrency.EffectValue / 100f));

        }

        /// <summary>
        /// Returns the amount of reforge currency received for cancelling reforge of an item
        /// </summary>
        /// <param name="itemToDivide"></param>
        /// <param name="renewCurrency"></param>
        /// <returns></returns>
        public static int ReceivedReforgeCurrencyAmountFromRenew(GearItem itemToDivide, GearItem renewCurrency)
        {
            // This runs before the token check, so an item with nothing to return gives 0 without
            // logging the bad-effect warning.
            if (itemToDivide.ReforgePowderToReturn <= 0)
                return 0;

            if (renewCurrency.Effect != GearItem.ItemEffect.RenewTokenLesser && renewCurrency.Effect != GearItem.ItemEffect.RenewTokenSuperior)
            {
                Log.Message(MessageType.Warning, "renew currency has bad effect type");
                return 0;
            }

            return GMath.Round(itemToDivide.ReforgePowderToReturn * (renewCurrency.EffectValue / 100f));
        }

        public static int OrbUpgradePrice(int level)
        {
            // Example: level 1 gives 1/320 + 10 + 15, about 25; level 5 gives 5^3.56/320 ≈ 0.96
            // plus 65, about 66.
            return GMath.Round((Mathf.Pow(level, 3.56f) / 320) + (MAX_ORBS_ENHANCE_LEVEL * level) + 15);
        }

        /// <summary>
        /// Sums table entries 0 through EnhanceLevel inclusive, stopping at the table's end.
        /// Example: table [0, 10, 20, 40] and EnhanceLevel 2 give 30.
        /// </summary>
        public static int GetCurrentLevelEnhancePoints(GearItem glyph)
        {
            List<int> levels = GameMaster.World.Config.GetGlyphPointsToNextLevel(glyph.Quality);
            int points = 0;
            for(int i=0; i<=glyph.EnhanceLevel && i < levels.Count; i++)
            {
                points += levels[i];
            }
            return points;
        }

        /// <summary>
        /// Returns only the next step's cost, the entry at EnhanceLevel + 1, or 0 when the quality
        /// has no table or the glyph is on its last entry.
        /// </summary>
        public static int GetNextLevelEnhancePoints(GearItem glyph)
        {
            int currentEnhanceLevel = glyph.EnhanceLevel;
            currentEnhanceLevel += 1;

            List<int> levels = GameMaster.World.Config.GetGlyphPointsToNextLevel(glyph.Quality);

            if (levels == null)
                return 0;
            if (currentEnhanceLevel >= levels.Count)
                return 0;
            int pointsToCheck = levels[currentEnhanceLevel];

            return pointsToCheck;
        }

        public static int GetMaxEnhancePointsForLevel(GearItem.ItemQuality quality, int level)
        {
            // Levels outside 0 to MAX_ORBS_ENHANCE_LEVEL, or past the table's end, give 0, which
            // the enhancement loops read as the end of the table.
            if (level > MAX_ORBS_ENHANCE_LEVEL)
            {
                Log.Message(MessageType.Warning, level," level is higher than max orb enhance level");
                return 0;
            }
            if(level < 0)
            {
                Log.Message(MessageType.Warning,level, " level is lower than 0");
                return 0;
            }
            List<int> levels = GameMaster.World.Config.GetGlyphPointsToNextLevel(quality);

            if(levels.Count > level)
            {
                return levels[level];
            }
            else
            {
                return 0;
            }
        }

        public static int GetSumOfEnhancePoints(List<GearItem> listOfGlyphs)
        {
            if (null == listOfGlyphs)
                return 0;
            
            int sumOfPoints = 0;
            for(int i=0; i<listOfGlyphs.Count; i++)
            {
                var glyph = listOfGlyphs[i];
                if (glyph != null)
                {
                    // Dedicated enhance materials add their EffectValue directly; any other glyph
                    // adds what GetEnhancePoints reports. Null lists and null entries add nothing.
                    sumOfPoints += glyph.IsOrbEnhanceMatarial() ? glyph.EffectValue : glyph.GetEnhancePoints();
                }
            }
            return sumOfPoints;
        }

        /// <summary>
        /// Returns the level of an orb after adding material glyphs to enhance
        /// </summary>
        /// <param name="glyph"></param>
        /// <param name="listOgGlyphs"></param>
        /// <returns></returns>
        public static int GetNextPossibleEnhanceLevel(GearItem glyph, List<GearItem> listOgGlyphs)
        {
            int currentEnhanceLevel = glyph.EnhanceLevel;
            int sumOfPoints = GetSumOfEnhancePoints(listOgGlyphs);

            // The glyph's stored UpgradePoints are pooled with the materials before any level is
            // paid for.
            sumOfPoints += glyph.UpgradePoints;
            int pointsToCheck = 0;
            // Pays for levels one at a time from the pool; the counter only caps the loop at 16
            // passes.
            for (int i = 15; i >= 0; i--)
            {
                pointsToCheck = GetMaxEnhancePointsForLevel(glyph.Quality,currentEnhanceLevel+1);
                // Stops when the remaining points fall short of the next step. An exact match
                // completes that level, as in GetEnhanceProgress. A zero cost (end of table) also
                // stops.
                if (pointsToCheck == 0 || sumOfPoints < pointsToCheck)
                {
                    break;
                }
                else
                {
                    currentEnhanceLevel += 1;
                    sumOfPoints -= pointsToCheck;
                }
            }

            // Returns one above the last level fully paid for, capped at MAX_ORBS_ENHANCE_LEVEL.
            // Example: EnhanceLevel 2, costs 50 for level 3 and 80 for level 4, pool 60: level 3
            // is paid with 10 left, 10 < 80 stops, and 4 is returned.
            if (currentEnhanceLevel>=MAX_ORBS_ENHANCE_LEVEL)
            {
                return MAX_ORBS_ENHANCE_LEVEL;
            }
            return (currentEnhanceLevel + 1);
        }

        /// <summary>
        /// Returns enhance progress after adding material glyphs to enhance
        /// outputs currentPoints and neededPoints - amount of points for an orb to level up
        /// </summary>
        /// <param name="glyph"></param>
        /// <param name="listOgGlyphs"></param>
        /// <param name="currentPoints"></param>
        /// <param name="neededPoints"></param>
        /// <returns></returns>
        public static float GetEnhanceProgress(GearItem glyph, List<GearItem> listOgGlyphs, ref int currentPoints, ref int neededPoints)
        {
            int currentEnhanceLevel = glyph.EnhanceLevel;
            int sumOfPoints = GetSumOfEnhancePoints(listOgGlyphs);

            sumOfPoints += glyph.UpgradePoints;
            int pointsNeededForNextLvl = 0;
            float result = 0;
            // Same loop as GetNextPossibleEnhanceLevel, counting levels gained in result, but with
            // no zero-cost stop: a 0 cost never meets the break test, so the loop uses up its
            // passes and the method returns 10 below.
            for (int i = 15; i >= 0; i--)
            {
                pointsNeededForNextLvl = GetMaxEnhancePointsForLevel(glyph.Quality, currentEnhanceLevel + 1);
                if (sumOfPoints < pointsNeededForNextLvl)
                {
                    break;
                }
                else
                {
                    currentEnhanceLevel += 1;
                    sumOfPoints -= pointsNeededForNextLvl;
                    result += 1f;
                }
            }


            currentPoints = sumOfPoints;
            neededPoints = pointsNeededForNextLvl;

            if (pointsNeededForNextLvl == 0)
                return (10f);

            // Levels gained plus the fraction toward the next: pool 60 with costs 50 then 80 gives
            // 1 + 10/80 = 1.125, with currentPoints 10 and neededPoints 80.
            return(result + (float)sumOfPoints / pointsNeededForNextLvl);
        }

        /// <summary>
        /// Adds copies of one material on top of the orb's UpgradePoints until the next level's
        /// cost is reached. Example: UpgradePoints 10, cost 50, EffectValue 15 give 25, 40, 55, so
        /// 3. Null arguments log a warning and return 0.
        /// </summary>
        public static int GetEnhanceMaterialAmountRequiredToNextLevel(GearItem orb, GearItem enhanceMaterialItem, int enhanceMaterialCount)
        {
            if(orb == null)
            {
                Log.Message(MessageType.Warning, orb," orb is null");
                return 0;
            }

            if(enhanceMaterialItem == null)
            {
                Log.Message(MessageType.Warning, enhanceMaterialItem, " enhance material item is null");
                return 0;
            }

            int currentEnhanceLevel = orb.EnhanceLevel;
            int pointsToCheckForNextLvl = GetMaxEnhancePointsForLevel(orb.Quality, currentEnhanceLevel + 1);
            int sumOfPoints = orb.UpgradePoints;
            int glyphsCountNeeded = 0;
            for(int i = 0; i < enhanceMaterialCount; i ++)
            {
                sumOfPoints += enhanceMaterialItem.EffectValue;
                glyphsCountNeeded += 1;
                if(sumOfPoints >= pointsToCheckForNextLvl)
                {
                    return glyphsCountNeeded;
                }
            }

            // If the copies never reach the cost, all enhanceMaterialCount copies are returned; a
            // count of zero or less returns 0.
            return glyphsCountNeeded;
        }

        public static int GetReforgePoints(int potential, int level, int itemBoostLevel)
        {
            // Each level above 1 adds the larger of a config floor and 30% of potential; each
            // boost level adds the larger of another floor and the full potential. With both
            // floors lower: potential 100, level 5, boost 2 give 4*30 + 2*100 = 320.
            return GMath.Round((level - 1) * Mathf.Max(GameMaster.World.Config.ReforgePointsUpgradeLevelModyfier, GMath.Round(potential * 0.3f)) + itemBoostLevel * Mathf.Max(GameMaster.World.Config.ReforgePointsBoostLevelModyfier, potential));
        }
    }
}
