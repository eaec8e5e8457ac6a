/*
 * Builds TextMeshPro rich-text sprite tags that embed game icons in strings. Enum values or perk
 * names are mapped through static tables to sprite indices in one of four sprite assets
 * (text_icons, event_bonus_types, passive_effects, text_stats). The results are formatted into tag
 * templates, optionally with a colour and a size. Colours are written as six hex digits from the
 * RGB channels, and alpha is dropped. Lookups that miss usually log a warning and return an empty
 * string, so callers can concatenate the result without checks; the indexed stat tag falls back to
 * index 0 instead.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
    public static class QLTextIconGetter
    {
        /// <summary>
        /// Sprite indices in the event_bonus_types asset. Crit and ActionPoint share index 1, so
        /// they show the same icon.
        /// </summary>
        private static readonly Dictionary<EventBonusType, int> EventBonusToIconID = new Dictionary<EventBonusType, int>
        {
            { EventBonusType.CritVal, 0 },
            { EventBonusType.Crit, 1 },
            { EventBonusType.Health, 2 },
            { EventBonusType.Attack, 3 },
            { EventBonusType.Dodge, 4 },
            { EventBonusType.Defence, 5 },
            { EventBonusType.Magic, 6 },
            { EventBonusType.ActionPoint, 1 },
        };

        /// <summary>
        /// Sprite indices in the text_icons asset. The numbers are neither contiguous nor ordered
        /// by key, so each new icon type needs its own entry here, or GetIconId returns -1.
        /// </summary>
        private static readonly Dictionary<QLTextIconType, int> IconToAtlasId = new Dictionary<QLTextIconType, int>
        {
            { QLTextIconType.SpinToken, 0 },
            { QLTextIconType.Experience, 1 },
            { QLTextIconType.Ethernium, 2 },
            { QLTextIconType.Stamina, 3 },
            { QLTextIconType.Energy, 4 },
            { QLTextIconType.Gems, 5 },
            { QLTextIconType.EnergyStew, 6 },
            { QLTextIconType.Gold, 7 },
            { QLTextIconType.Timer, 8 },
            { QLTextIconType.Arrow, 9 },
            { QLTextIconType.Star, 10 },
            { QLTextIconType.Scroll1, 11 },
            { QLTextIconType.Scroll2, 12 },
            { QLTextIconType.ExtractCurrency, 13 },
            { QLTextIconType.Yes, 14 },
            { QLTextIconType.No, 15 },
            { QLTextIconType.Powder, 16 },
            { QLTextIconType.ReforgeCurrency, 17 },
            { QLTextIconType.Play, 18 },
            { QLTextIconType.ArrowRight, 20 },
            { QLTextIconType.WearableSet, 21 },
            { QLTextIconType.Sword, 24 },
            { QLTextIconType.ArenaTicket, 30 },
            { QLTextIconType.Reward, 31 },
            { QLTextIconType.Skull, 19 },
            { QLTextIconType.BattleEventEnergy, 33 },
            { QLTextIconType.BattleEventAutoCurrency, 34 },
            { QLTextIconType.Fame, 38 },
            { QLTextIconType.GuildExp, 39 },
            { QLTextIconType.BossTicket, 43},
            { QLTextIconType.MageTicket, 41},
            { QLTextIconType.WarriorTicket, 42},
        };

        /// <summary>
        /// Keyed by perk type string, with indices in text_icons. fame_level uses the same index as
        /// QLTextIconType.Fame.
        /// </summary>
        private static readonly Dictionary<string, int> PerkToAtlasId = new Dictionary<string, int>
        {
            { "guild_level", 37 },
            { "fame_level", 38 },
        };

        /// <summary>
        /// Battle log icons also live in text_icons and share its index space with IconToAtlasId.
        /// </summary>
        private static readonly Dictionary<QLBattleLogIconType, int> BattleLogIconTypeToAtlasId = new Dictionary<QLBattleLogIconType, int>
        {
            { QLBattleLogIconType.Attack, 29 },
            { QLBattleLogIconType.Heal, 27 },
            { QLBattleLogIconType.FireBall, 26 },
            { QLBattleLogIconType.Blizzard, 25 },
        };

        /// <summary>
        /// Indices in the passive_effects asset. Several effects share a sprite: HealPct and
        /// HealVal both use 8, and AOECritPct and MeleCritChancePct both use 3.
        /// </summary>
        private static readonly Dictionary<PassiveEffectType, int> PassiveEffectIconToAtlasID = new Dictionary<PassiveEffectType, int>
        {
            { PassiveEffectType.ActiveSkillsValuePct, 0 },
            { PassiveEffectType.AOECritPct, 3 },
            { PassiveEffectType.DamagePct, 2 },
            { PassiveEffectType.DebuffAoeDamagePct, 1 },
            { PassiveEffectType.DebuffAoeDefensePct, 5 },
            { PassiveEffectType.DebuffAoeMagicPct, 10 },
            { PassiveEffectType.DefensePct, 6 },
            { PassiveEffectType.DodgePct, 7 },
            { PassiveEffectType.HealPct, 8 },
            { PassiveEffectType.HealVal, 8 },
            { PassiveEffectType.HitAllPct, 9 },
            { PassiveEffectType.HitMagicPct, 9 },
            { PassiveEffectType.HitMeleePct, 13 },
            { PassiveEffectType.MeleCritChancePct, 3 },
            { PassiveEffectType.ProlongWait, 18 },
            { PassiveEffectType.RedAllPct, 16 },
            { PassiveEffectType.RedMagicPct, 14 },
            { PassiveEffectType.RedMeleeCritHitPct, 4 },
            { PassiveEffectType.RedMeleePct, 15 },
            { PassiveEffectType.ReviveOnceWithHealthPct, 17 },
        };

        /// <summary>
        /// Indices in the text_stats asset, used only by the indexed stat tag; the by-name tags
        /// bypass this table.
        /// </summary>
        private static readonly Dictionary<QLTextStatType, int> StatIconToAtlasId = new Dictionary<QLTextStatType, int>
        {
            { QLTextStatType.Magic, 0 },
            { QLTextStatType.Health, 1 },
            { QLTextStatType.Attack, 2 },
            { QLTextStatType.Defence, 3 },
        };

        /// <summary>
        /// Colour placeholders in templates that already contain '#' expect bare hex digits such as
        /// FF7F00. The battle-log colour template has no '#', so its callers supply the '#'.
        /// </summary>
        private const string TEXT_MESH_PRO_SPRITE_EVENT_BONUS_ICON = "<sprite=\"event_bonus_types\" index=\"{0}\" color=#{1}>";
        private const string TEXT_MESH_PRO_SPRITE_TAG = "<sprite=\"text_icons\" index=\"{0}\">";
        private const string TEXT_MESH_PRO_BATTLE_LOG_SPRITE_WITH_COLOR_TAG = "<sprite=\"text_icons\" index=\"{0}\" color={1}>";
        private const string TEXT_MESH_PRO_BATTLE_LOG_SPRITE_TAG = "<sprite=\"text_icons\" index=\"{0}\">";

        private const string TEXT_MESH_PRO_PASSIVE_EFFECT_ICON_TAG = "<sprite=\"passive_effects\" index=\"{0}\">";

        /// <summary>
        /// {2} receives either an empty string or the TEXT_MESH_PRO_SPRITE_SIZE fragment.
        /// </summary>
        private const string TEXT_MESH_PRO_SPRITE_WITH_COLOR_AND_SIZE = "<sprite=\"text_icons\" index=\"{0}\" color=#{1} {2}>";
        private const string TEXT_MESH_PRO_SPRITE_STAT_TAG = "<sprite=\"text_stats\" index=\"{0}\" color=#{1}>";
        /// <summary>
        /// Selects the sprite by name. {0} receives an enum value's name, so the asset's sprite
        /// names must match the enum member names.
        /// </summary>
        private const string TEXT_MESH_PRO_SPRITE_STAT_BY_NAME = "<sprite=\"text_stats\" name=\"{0}\" color=#{1}>";
        /// <summary>
        /// The leading space separates the size attribute from the colour when it is inserted into
        /// a tag.
        /// </summary>
        private const string TEXT_MESH_PRO_SPRITE_SIZE = " size={0}";

        public static string GetStatString(GearItem.StatType statType, Color color)
        {
            // Gear stats other than Health, Attack, Defence and Magic become QLTextStatType.None.
            // None is absent from StatIconToAtlasId, so they log a warning and show the index-0
            // sprite.
            var qlStatIconType = GetStatIconTypeByStat(statType);
            return GetStatString(qlStatIconType, color);
        }

        public static string GetStatString(QLTextStatType qlStatIconType, string color)
        {
            return string.Format(TEXT_MESH_PRO_SPRITE_STAT_BY_NAME, qlStatIconType, color);
        }

        public static string GetEventBonusIconString(EventBonusType type, Color color)
        {
            if (!EventBonusToIconID.ContainsKey(type))
            {
                Log.Message(MessageType.Warning, "Can't get icon with event bonus type: " + type);
                return string.Empty;
            }
            // Each channel is scaled to 0–255 and truncated before hex formatting. For example,
            // Color(1, 0.5, 0) gives 255, 127 and 0, which becomes FF7F00.
            var hex = $"{(int) (color.r * 255):X2}{(int) (color.g * 255):X2}{(int) (color.b * 255):X2}";
            return string.Format(TEXT_MESH_PRO_SPRITE_EVENT_BONUS_ICON, EventBonusToIconID[type], hex);
        }

        public static string GetStatString(QLTextStatType qlStatIconType, Color color)
        {
            if (!StatIconToAtlasId.TryGetValue(qlStatIconType, out var id))
            {
                Log.Message(MessageType.Warning, "Can't get icon id by " + qlStatIconType + " type, it's not registered");
                // Falls back to index 0 (the sprite registered for Magic) so the text still shows
                // a sprite rather than none.
                id = 0;
            }

            var hex = $"{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}";
            return string.Format(TEXT_MESH_PRO_SPRITE_STAT_TAG, id, hex);
        }

        public static string GetStatStringByName(QLTextStatType qlStatIconType, Color color)
        {
            // There is no table lookup: the stat's enum name goes straight into the tag, so unlike
            // GetStatString this never warns.
            var hex = $"{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}";
            return string.Format(TEXT_MESH_PRO_SPRITE_STAT_BY_NAME, qlStatIconType, hex);
        }

        public static string GetStatStringByName(GearItem.StatType gearItemStatType, Color color)
        {
            // Uses the gear stat's own enum name instead of mapping it to QLTextStatType as
            // GetStatString does.
            var hex = $"{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}";
            return string.Format(TEXT_MESH_PRO_SPRITE_STAT_BY_NAME, gearItemStatType, hex);
        }

        /// <summary>
        /// A skill's sprite in "text_icons": the SkillIcon value is its index there. A colour tints it.
        /// </summary>
        public static string GetSkillIcon(SkillIcon skillIcon, Color? color = null)
        {
            if (color == null)
                return string.Format(TEXT_MESH_PRO_SPRITE_TAG, (int)skillIcon);
            var c = color.Value;
            // The '#' is added here because the battle-log colour template has none.
            var hex = $"#{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}";
            return string.Format(TEXT_MESH_PRO_BATTLE_LOG_SPRITE_WITH_COLOR_TAG, (int)skillIcon, hex);
        }

        public static string GetIconString(QLTextIconType qlTextIconType)
        {
            var id = GetIconId(qlTextIconType);
            // A negative id marks an unregistered type, which GetIconId has already logged. The
            // empty result leaves the surrounding text unchanged.
            if (id < 0)
            {
                return string.Empty;
            }

            return string.Format(TEXT_MESH_PRO_SPRITE_TAG, id);
        }

        public static string GetIconString(PassiveEffectType effect)
        {
            var id = GetIconId(effect);
            if (id < 0)
            {
                return string.Empty;
            }
            return string.Format(TEXT_MESH_PRO_PASSIVE_EFFECT_ICON_TAG, id);
        }

        public static string GetIconString(QLBattleLogIconType qlTextIconType, string color = "#FFFFFFFF")
        {
            var id = GetIconId(qlTextIconType);
            if (id < 0)
            {
                return string.Empty;
            }

            return string.Format(TEXT_MESH_PRO_SPRITE_TAG, id, color);
        }

        public static string GetIconString(QLBattleLogIconType qlTextIconType, ISpellModel spell, string color = null)
        {
            var id = GetIconId(qlTextIconType);
            if (id < 0)
            {
                return string.Empty;
            }

            // A null or empty colour falls back to opaque white. A supplied colour must include
            // its leading '#'.
            return string.Format(TEXT_MESH_PRO_BATTLE_LOG_SPRITE_WITH_COLOR_TAG, id, string.IsNullOrEmpty(color) ? "#FFFFFFFF" : color);
        }

        public static string GetIconString(QLTextIconType qlTextIconType, Color color, int? size = null)
        {
            var id = GetIconId(qlTextIconType);
            
            if (id < 0)
            {
                return string.Empty;
            }

            var sizeText = string.Empty;

            // Trace with Gold (id 7), white and size 40: the result is index="7" color=#FFFFFF
            // size=40 with two spaces, one from the template and one from the fragment. Without a
            // size, the tag ends in a space before '>'.
            if (size != null)
            {
                sizeText = string.Format(TEXT_MESH_PRO_SPRITE_SIZE, size);
            }

            var hex = $"{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}";
            return string.Format(TEXT_MESH_PRO_SPRITE_WITH_COLOR_AND_SIZE, id, hex, sizeText);
        }

        public static string GetPerkIcon(string perkType)
        {
            // Unlike the enum lookups, an unknown perk returns an empty string without logging.
            if (!PerkToAtlasId.ContainsKey(perkType))
            {
                return string.Empty;
            }

            return string.Format(TEXT_MESH_PRO_SPRITE_TAG, PerkToAtlasId[perkType]);
        }

        private static int GetIconId(PassiveEffectType effect)
        {
            if (!PassiveEffectIconToAtlasID.TryGetValue(effect, out var id))
            {
                id = -1;
                // A missing passive-effect icon is logged as a warning on the Dev server type and
                // as an error on any other.
                Log.Message(GameplaySettings.StoredServerType.Get() == ServerType.Dev ?
                    MessageType.Warning : MessageType.Error,
                    "missing passive effect icon, type: " + effect);
            }

            return id;
        }

        private static int GetIconId(QLTextIconType qlTextIconType)
        {
            if (!IconToAtlasId.TryGetValue(qlTextIconType, out var id))
            {
                // Callers treat any negative id as "no icon" and return an empty string.
                id = -1;
                Log.Message(MessageType.Warning, "Can't get icon id by " + qlTextIconType + " type, it's not registered");
            }
            return id;
        }

        private static int GetIconId(QLBattleLogIconType type)
        {
            if (!BattleLogIconTypeToAtlasId.TryGetValue(type, out var id))
            {
                id = -1;
                Log.Message(MessageType.Warning, "Can't get icon id by " + type + " type, it's not registered");
            }
            return id;
        }

        private static QLTextStatType GetStatIconTypeByStat(GearItem.StatType stat)
        {
            // Only the four shared stats map; any other gear stat stays None.
            var res = QLTextStatType.None;

            switch (stat)
            {
                case GearItem.StatType.Health:
                    res = QLTextStatType.Health;
                    break;
                case GearItem.StatType.Attack:
                    res = QLTextStatType.Attack;
                    break;
                case GearItem.StatType.Defence:
                    res = QLTextStatType.Defence;
                    break;
                case GearItem.StatType.Magic:
                    res = QLTextStatType.Magic;
                    break;
            }

            return res;
        }
    }
}
