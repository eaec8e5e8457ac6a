/*
 * Reads one perk from a data entity: its kind, its per-level values under "lvls" and its "txt"
 * format string. Levels are 1-based and map to list index level-1, with level 0 or below treated
 * as level 1. Each property re-reads the entity on access.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;

namespace Questland
{
    public class Perk : InfoEntityData
    {
        /// <summary>
        /// These values are compared with Type (the "kind" field) when Perks.GetPerkByType looks a
        /// perk up.
        /// </summary>
        public const string VIP_STATUS_PURCHASE_PREMIUM_PCT = "purchase_premium_per";
        public const string VIP_STATUS_ENERGY_STEW_USES = "energy_stew_uses";
        public const string VIP_STATUS_STAMINA_STEW_USES = "energy_stew_uses";
        public const string VIP_STATUS_ENERGY_BUY_USES = "energy_buy_uses";
        public const string VIP_STATUS_JOURNEY_RELOAD = "journey_reloads";
        public const string VIP_STATUS_SHOP_RELOAD = "shop_reloads";
        public const string VIP_STATUS_BATTLE_STAGE_RESET = "stage_battlecount_resets";
        public const string VIP_STATUS_ARENA_TICKET_USES = "league_points_stew_uses";
        public const string VIP_STATUS_BATTLE_X10_USES = "battle_x10_uses";
        public const string VIP_STATUS_SKIP_ENABLED = "enable_autocalc_skip";

        public Perk(DataEntity.InterEntity entity) : base(entity)
        {
        }

        public string Type => Entity.Value<string>(true, "kind");

        /// <summary>
        /// Rebuilt on every read, and null when "lvls" is missing.
        /// </summary>
        public List<int> PerksForLevels
        {
            get
            {
                var child = new DataEntity.InterEntity(Entity, false, "lvls");

                if (!child.IsValid) return null;

                var entries = child.GetMyChildren(entity => entity.Value<int>());

                return entries;
            }
        }

        public int MaxLevel
        {
            get
            {
                var vipLevels = PerksForLevels;

                return vipLevels?.Count ?? 0;
            }
        }

        public float ValueForLevel(int level)
        {
            // Example with lvls [0, 5, 10]: level 3 gives 10, level 0 or 1 gives 0, and level 4,
            // past the end, gives 0.
            var vipIndex = Math.Max(0, level - 1);

            var perksForLevels = PerksForLevels;
            if (perksForLevels == null || perksForLevels.Count <= 0 || perksForLevels.Count <= vipIndex) return 0;

            return perksForLevels[vipIndex];
        }
        
        public string TextToShow(int level)
        {
            var index = Math.Max(0, level - 1);

            // A format string whose {0} receives the level's value.
            var text = Entity.Value<string>(false, "txt");

            int value;
            // A missing value only logs a warning; the text is still formatted, using 0.
            if (!TryGetFromList(PerksForLevels, index, out value))
                GLog.Warning("Can't get perk for type by index. ",
                    "Perk type: " + Type + ", index: " + index);

            return string.Format(text, value);
        }

        private bool TryGetFromList(List<int> list, int index, out int value)
        {
            // Only the upper bound is checked, because both callers clamp the index to 0 or above.
            if (list == null || list.Count <= index)
            {
                value = 0;
                return false;
            }

            value = list[index];
            return true;
        }
    }
}
