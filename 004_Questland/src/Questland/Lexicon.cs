/*
 * Turns game enums, keys and tag strings into display text through the world's translation table
 * (GameMaster.World.Translation), which must exist before any method here is called. Static
 * dictionaries and switches pick a key for each value. LexiconTags keys go through Get, and plain
 * tag strings go through GetByTextTag. The overloads that take arguments pass the translated
 * template to string.Format; if that throws, they log a warning and return the tag name. Many
 * lookups for a value with no entry log a warning and return an empty string, so the UI shows
 * nothing rather than failing.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland;
using Battle = Tornelia.Questland.Battle;
using Tornelia.Stone.Logging;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Every member is static and no instance state is kept, so callers use Lexicon.X directly.
    /// </summary>
    public class Lexicon
    {
        /// <summary>
        /// Read by GetHeroSkill. A skill with no entry yields an empty string and no warning. HP
        /// shares T_HEALTH with the Health entry of HeroStats, so both show the same text.
        /// </summary>
        private static readonly Dictionary<HeroCharacteristics.Skill, LexiconTags> SkillKeys = new Dictionary<HeroCharacteristics.Skill, LexiconTags>
        {
            {HeroCharacteristics.Skill.Damage, LexiconTags.T_DAMAGE},
            {HeroCharacteristics.Skill.CritChance, LexiconTags.T_CRIT_CHANCE},
            {HeroCharacteristics.Skill.CritDamage, LexiconTags.T_CRIT_DAMAGE},
            {HeroCharacteristics.Skill.SkillPower, LexiconTags.T_SKILL_POWER},
            {HeroCharacteristics.Skill.Dodge, LexiconTags.I_DODGE},
            {HeroCharacteristics.Skill.HP, LexiconTags.T_HEALTH},
        };

        /// <summary>
        /// Read by GetDifficulty. Only these three difficulties have text; any other value is
        /// logged and shown as empty.
        /// </summary>
        private static readonly Dictionary<BattleDifficulty, LexiconTags> BattleDifficulties = new Dictionary<BattleDifficulty, LexiconTags>
        {
            { BattleDifficulty.Normal, LexiconTags.T_DIFFICULTY_NORMAL },
            { BattleDifficulty.Hard, LexiconTags.T_DIFFICULTY_HARD },
            { BattleDifficulty.Hell, LexiconTags.T_DIFFICULTY_HELL },
        };

        /// <summary>
        /// Read by GetItemQuality, covering ten qualities from Common to RelicPlus. A quality not
        /// listed here yields an empty string without a warning.
        /// </summary>
        private static readonly Dictionary<GearItem.ItemQuality, LexiconTags> ItemQuality = new Dictionary<GearItem.ItemQuality, LexiconTags>
        {
            {GearItem.ItemQuality.Common, LexiconTags.T_COMMON},
            {GearItem.ItemQuality.Uncommon, LexiconTags.T_UNCOMMON},
            {GearItem.ItemQuality.Rare, LexiconTags.T_RARE},
            {GearItem.ItemQuality.Epic, LexiconTags.T_EPIC},
            {GearItem.ItemQuality.Legendary, LexiconTags.T_LEGENDARY},
            {GearItem.ItemQuality.LegendaryPlus, LexiconTags.T_LEGENDARY_PLUS},
            {GearItem.ItemQuality.Artifact, LexiconTags.T_ARTIFACT},
            {GearItem.ItemQuality.ArtifactPlus, LexiconTags.T_ARTIFACT_PLUS},
            {GearItem.ItemQuality.Relic, LexiconTags.T_RELIC},
            {GearItem.ItemQuality.RelicPlus, LexiconTags.T_RELIC_PLUS},
        };

        /// <summary>
        /// Read by GetHeroStat. The keys do not always match the enum names: Concentration resolves
        /// through T_FOCUS and Dexterity through T_AGILITY. The last four entries use the same keys
        /// as StatShortcuts.
        /// </summary>
        private static readonly Dictionary<HeroCharacteristics.Stat, LexiconTags> HeroStats = new Dictionary<HeroCharacteristics.Stat, LexiconTags>
        {
            {HeroCharacteristics.Stat.Concentration, LexiconTags.T_FOCUS},
            {HeroCharacteristics.Stat.Dexterity, LexiconTags.T_AGILITY},
            {HeroCharacteristics.Stat.Intellect, LexiconTags.T_INTELLECT},
            {HeroCharacteristics.Stat.Luck, LexiconTags.T_LUCK},
            {HeroCharacteristics.Stat.Strength, LexiconTags.T_STRENGTH},
            {HeroCharacteristics.Stat.Vitality, LexiconTags.T_VITALITY},
            {HeroCharacteristics.Stat.Attack, LexiconTags.T_ATTACK},
            {HeroCharacteristics.Stat.Defense, LexiconTags.T_DEFENSE},
            {HeroCharacteristics.Stat.Health, LexiconTags.T_HEALTH},
            {HeroCharacteristics.Stat.Magic, LexiconTags.T_MAGIC},
        };

        /// <summary>
        /// Read by GetStatShortcut, covering only the four gear stat types. It uses the full stat
        /// keys, so it gives the same text as GetHeroStat for the matching hero stats.
        /// </summary>
        private static readonly Dictionary<GearItem.StatType, LexiconTags> StatShortcuts = new Dictionary<GearItem.StatType, LexiconTags>
        {
            {GearItem.StatType.Attack, LexiconTags.T_ATTACK},
            {GearItem.StatType.Defence, LexiconTags.T_DEFENSE},
            {GearItem.StatType.Health, LexiconTags.T_HEALTH},
            {GearItem.StatType.Magic, LexiconTags.T_MAGIC},
        };

        /// <summary>
        /// Read by GetEventTitle. The _OBSOLETE subevent values still have entries, so they keep
        /// resolving to a title. Trade resolves through the merge-recipe key.
        /// </summary>
        private static readonly Dictionary<SubeventType, LexiconTags> EventTypesDict = new Dictionary<SubeventType, LexiconTags>
        {
            { SubeventType.ChestBuyEvent_OBSOLETE, LexiconTags.T_SUBEVENT_TYPE_CHEST_BUY },
            { SubeventType.ChestBuyGolden_OBSOLETE, LexiconTags.T_SUBEVENT_TYPE_CHEST_BUY_GOLDEN },
            { SubeventType.Trade, LexiconTags.T_SUBEVENT_TYPE_MERGE_RECIPE },
            { SubeventType.NoobWeek, LexiconTags.T_SUBEVENT_TYPE_NOOB_WEEK },
            { SubeventType.SpendPremium, LexiconTags.T_SUBEVENT_TYPE_SPEND_PREMIUM },
            { SubeventType.SpendPremiumDaily, LexiconTags.T_SUBEVENT_TYPE_SPEND_PREMIUM_DAILY },
            { SubeventType.SpinBuy_OBSOLETE, LexiconTags.T_SUBEVENT_TYPE_SPIN_BUY },
            { SubeventType.TopupPremium, LexiconTags.T_SUBEVENT_TYPE_TOPUP_PREMIUM },
            { SubeventType.TopupPremiumDaily, LexiconTags.T_SUBEVENT_TYPE_TOPUP_PREMIUM_DAILY },
        };

        /// <summary>
        /// Keyed by lowercase attribute strings and compared with the default case-sensitive
        /// comparer, so "Damage" would not match "damage". The values are tag strings rather than
        /// LexiconTags, so GetGuildAttribute resolves them with GetByTextTag.
        /// </summary>
        private static readonly Dictionary<string, string> GuildAttributesDict = new Dictionary<string, string>
        {
			{"damage", "T_GUILD_ATTRIBUTE_ATTACK"},
			{"defence", "T_GUILD_ATTRIBUTE_DEFENCE"},
			{"hp", "T_GUILD_ATTRIBUTE_HEALTH"},
			{"magic", "T_GUILD_ATTRIBUTE_MAGIC"},
			{"dodge", "T_GUILD_ATTRIBUTE_DODGE"},
			{"crit", "T_GUILD_ATTRIBUTE_CRIT"}
        };

        /// <summary>
        /// The field has the same name as the EventBonusType enum. Inside this class the bare name
        /// refers to the field, which is why the keys are written as Questland.EventBonusType. The
        /// first six entries reuse the guild attribute tags; CritVal and ActionPoint have their own
        /// tags.
        /// </summary>
        private static readonly Dictionary<EventBonusType, string> EventBonusType = new Dictionary<EventBonusType, string>
        {
			{Questland.EventBonusType.Attack, "T_GUILD_ATTRIBUTE_ATTACK"},
			{Questland.EventBonusType.Defence, "T_GUILD_ATTRIBUTE_DEFENCE"},
			{Questland.EventBonusType.Health, "T_GUILD_ATTRIBUTE_HEALTH"},
			{Questland.EventBonusType.Magic, "T_GUILD_ATTRIBUTE_MAGIC"},
			{Questland.EventBonusType.Dodge, "T_GUILD_ATTRIBUTE_DODGE"},
			{Questland.EventBonusType.Crit, "T_GUILD_ATTRIBUTE_CRIT"},
            {Questland.EventBonusType.CritVal, "T_EVENT_BONUS_ATTRIBUTE_CRIT_VAL"},
            {Questland.EventBonusType.ActionPoint, "T_EVENT_BONUS_ATTRIBUTE_ACTION_POINT"}
        };

        /// <summary>
        /// Read by GetEquipSlot. GearItem.EquipSlot.None has no entry on purpose: GetEquipSlot
        /// returns an empty string for it without logging. Glyphs resolves through the orb slot
        /// tag.
        /// </summary>
        private static readonly Dictionary<GearItem.EquipSlot, string> EquipSlotsDict = new Dictionary<GearItem.EquipSlot, string>
        {
            { GearItem.EquipSlot.MainHand, "T_SLOT_MAIN_HAND" },
            { GearItem.EquipSlot.OffHand, "T_SLOT_OFF_HAND" },
            { GearItem.EquipSlot.Pet, "T_SLOT_PET" },
            { GearItem.EquipSlot.Talisman, "T_SLOT_TALISMAN" },
            { GearItem.EquipSlot.Amulet, "T_SLOT_AMULET" },
            { GearItem.EquipSlot.Ring, "T_SLOT_RING" },
            { GearItem.EquipSlot.Legs, "T_SLOT_LEGS" },
            { GearItem.EquipSlot.Hands, "T_SLOT_HANDS" },
            { GearItem.EquipSlot.Chest, "T_SLOT_CHEST" },
            { GearItem.EquipSlot.Head, "T_SLOT_HEAD" },
            { GearItem.EquipSlot.Glyphs, "T_SLOT_ORB" },
            { GearItem.EquipSlot.Valuable, "T_SLOT_VALUABLE" },
            { GearItem.EquipSlot.Usable, "T_SLOT_USABLE" },
            { GearItem.EquipSlot.ExactShard, "T_SLOT_EXACT_SHARD" },
            { GearItem.EquipSlot.Giftbox, "T_SLOT_GIFTBOX" },
            { GearItem.EquipSlot.Lockbox, "T_SLOT_LOCKBOX" },
            { GearItem.EquipSlot.GuildBanner, "T_SLOT_GUILD_BANNER" }
        };

        /// <summary>
        /// Read by GetPlace. Many places share one tag, so they show the same label. For example,
        /// Battle, BattleEnergy and BattleLevelUp all use T_PLACE_BATTLE, and every HeroItems
        /// sub-place uses T_PLACE_HERO_ITEMS. The stage and stage-loot variants for each difficulty
        /// share that difficulty's tag.
        /// </summary>
        private static readonly Dictionary<Place, string> Places = new Dictionary<Place, string>
        {
            { Place.Bank, "T_PLACE_BANK" },
            { Place.BarberShop, "T_PLACE_BARBERSHOP" },
            { Place.Battle, "T_PLACE_BATTLE" },
            { Place.BattleEnergy, "T_PLACE_BATTLE" },
            { Place.BattleLevelUp, "T_PLACE_BATTLE" },
            { Place.BattleLocationStageLoot, "T_PLACE_STAGE" },
            { Place.BattleLocationStageLoot_Normal, "T_PLACE_DIFFICULTY_NORMAL" },
            { Place.BattleLocationStageLoot_Hard, "T_PLACE_DIFFICULTY_HARD" },
            { Place.BattleLocationStageLoot_Hell, "T_PLACE_DIFFICULTY_HELL" },
            { Place.BattleLocationStage, "T_PLACE_STAGE" },
            { Place.BattleLocationStage_Normal, "T_PLACE_DIFFICULTY_NORMAL" },
            { Place.BattleLocationStage_Hard, "T_PLACE_DIFFICULTY_HARD" },
            { Place.BattleLocationStage_Hell, "T_PLACE_DIFFICULTY_HELL" },
            { Place.ChestShop, "T_PLACE_CHESTSHOP" },
            { Place.ChestPremium, "T_PLACE_CHESTSHOP" },
            { Place.City, "T_PLACE_CITY" },
            { Place.EventEnter, "T_PLACE_EVENTS" },
            { Place.EventTrade, "T_PLACE_EVENTS" },
            { Place.Forge, "T_PLACE_FORGE" },
            { Place.ForgeExtract, "T_PLACE_FORGE_EXTRACT" },
            { Place.ForgeSmelt, "T_PLACE_FORGE_SMELT" },
            { Place.ForgeMerge, "T_PLACE_FORGE_CRAFT" },
            { Place.ForgeReforge, "T_PLACE_REFORGE" },
            { Place.Hero, "T_PLACE_HERO" },
            { Place.HeroCollections, "T_PLACE_HERO_COLLECTIONS" },
            { Place.HeroGear, "T_PLACE_HERO_GEAR" },
            { Place.HeroItems, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsGiftbox, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsGiftboxCraftbox, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsGiftboxGearbox, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsGiftboxOrbBag, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsGiftboxPartbox, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsGiftboxUsablebox, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsKeyparts, "T_PLACE_HERO_ITEMS" },
            { Place.HeroOrbs, "T_PLACE_HERO_ORBS" },
            { Place.HeroParts, "T_PLACE_HERO_PARTS" },
            { Place.Home, "T_PLACE_HOME" },
            { Place.ItemShop, "T_PLACE_ITEMSHOP" },
            { Place.Journey, "T_PLACE_JOURNEY" },
            { Place.Mail, "T_PLACE_MAIL" },
            { Place.TradeShop, "T_PLACE_TRADE_SHOP" },
            { Place.Shop, "T_PLACE_SHOP" },
            { Place.Spin, "T_PLACE_SPIN" },
            { Place.Tavern, "T_PLACE_TAVERN" },
            { Place.TavernSpin, "T_PLACE_TAVERN_SPIN" },
            { Place.Unknown, "T_PLACE_UNKNOWN" },
            { Place.BarterShopBarrel, "T_PLACE_BARREL_SHOP" },
            { Place.BarterShopStamp, "T_PLACE_STAMP_SHOP" },
            { Place.ForgeDivide, "T_PLACE_FORGE_DIVIDE" },
            { Place.HeroBonsues, "T_PLACE_HERO" },
            { Place.HeroItemsLockbox, "T_PLACE_HERO_ITEMS" },
            { Place.HeroItemsStew, "T_PLACE_HERO_ITEMS" },
            { Place.HeroOrbsLevelUp, "T_PLACE_HERO_ORBS" },
            { Place.HeroWearOrbs, "T_PLACE_HERO" },
            { Place.ChallengeBoss, "T_PLACE_CHALLENGE_BOSS" },
            { Place.EventBattle, "T_BATTLE_EVENT" },
            { Place.GuildTribute, "T_PLACE_GUILD_TRIBUTE" },
            { Place.Guild, "T_PLACE_GUILD" },
            { Place.GuildJoin,"T_PLACE_GUILD_CENTER" },
            { Place.GuildSendGift, "T_PLACE_SEND_GIFT" },
            { Place.GuildDonate, "T_PLACE_GUILD_DONATE" },
            { Place.EventChallengeCraft1, "T_PLACE_EVENT_CHALLENGECRAFT1" },
            { Place.EventChallengeCraft2, "T_PLACE_EVENT_CHALLENGECRAFT2" },
            { Place.EventChallengeCraft3, "T_PLACE_EVENT_CHALLENGECRAFT3" },
            { Place.EventChallengeCraft4, "T_PLACE_EVENT_CHALLENGECRAFT4" },
            { Place.EventChallengeCraft5, "T_PLACE_EVENT_CHALLENGECRAFT5" },
            { Place.EventChallengeCraft6, "T_PLACE_EVENT_CHALLENGECRAFT6" },
            { Place.EventChallengeCraft7, "T_PLACE_EVENT_CHALLENGECRAFT7" },
            { Place.EventSpend, "T_PLACE_EVENT_SPEND" },
            { Place.EventSpendDaily, "T_PLACE_EVENT_SPENDDAILY" },
            { Place.EventGroup1, "T_PLACE_EVENT_GROUP1" },
            { Place.EventGroup2, "T_PLACE_EVENT_GROUP2" },
            { Place.EventGroup3, "T_PLACE_EVENT_GROUP3" },
            { Place.EventGroup4, "T_PLACE_EVENT_GROUP4" },
            { Place.EventGroup5, "T_PLACE_EVENT_GROUP5" },
            { Place.EventGroup6, "T_PLACE_EVENT_GROUP6" },
            { Place.EventGroup7, "T_PLACE_EVENT_GROUP7" },
            { Place.EventGroup8, "T_PLACE_EVENT_GROUP8" },
            { Place.EventGroup9, "T_PLACE_EVENT_GROUP9" },
            { Place.EventGroup10, "T_PLACE_EVENT_GROUP10" },
            { Place.BattleEventMultipliers, "T_PLACE_EVENT_MULTIPLIERS" },
            { Place.BattleEventMilestones, "T_PLACE_EVENT_MILESTONES" },
            { Place.QuestEvents, "T_QUEST_EVENTS" },
            { Place.HomeGetItem, "T_PLACE_HOME_GET_ITEM" },
        };

        /// <summary>
        /// Read by GetOrbType. Only attack, defence and health orbs have names here.
        /// GearItem.StatType.Magic, for example, is logged as a missing orb type and returns an
        /// empty string.
        /// </summary>
        private static readonly Dictionary<GearItem.StatType, string> OrbsTypesNames = new Dictionary<GearItem.StatType, string>()
        {
            { GearItem.StatType.Attack, "I_ATTACK_ORB" },
            { GearItem.StatType.Defence, "I_DEFENSE_ORB" },
            { GearItem.StatType.Health, "I_HEALTH_ORB" },
        };


        /// <summary>
        /// The values are fixed display strings, not translation tags, so GetDefenceType returns
        /// them unchanged in every language. Like EventBonusType, the field shares its name with
        /// the enum, so the keys are fully qualified.
        /// </summary>
        private static readonly Dictionary<DefenceType, string> DefenceType = new Dictionary<DefenceType, string>
        {
            { Questland.DefenceType.Block, "BLOCK"},
            { Questland.DefenceType.CounterAttack, "COUNTER ATTACK"},
            { Questland.DefenceType.Reflected, "REFLECTED DAMAGE"},
            { Questland.DefenceType.WeakenAttack, "WEAKEN ATTACK"},
        };

        /// <summary>
        /// Only writes the code into the LanguageCode gameplay setting. Nothing here reloads or
        /// touches the translation table.
        /// </summary>
        public static void SetLanguage(string languageCode)
        {
            GameplaySettings.LanguageCode.Set(languageCode);
        }

        /// <summary>
        /// Passes the key straight to the translation table. What comes back for a key with no text
        /// is decided there, not here.
        /// </summary>
        public static string Get(LexiconTags key)
        {
            return GameMaster.World.Translation.Get(key);
        }

        /// <summary>
        /// Used for tags stored as strings rather than as LexiconTags values. A call with only a
        /// tag binds to this overload, not the params one, so the text is returned without
        /// string.Format and any braces in it stay as they are.
        /// </summary>
        public static string GetByTextTag(string textTag)
        {
            return GameMaster.World.Translation.GetByTextTag(textTag);
        }

        /// <summary>
        /// Looks up the template, then formats it with the arguments. For example, a template "{0}
        /// left" with argument 3 gives "3 left". If the template refers to {1} but only one
        /// argument is given, string.Format throws and the tag name is returned instead.
        /// </summary>
        public static string GetByTextTag(string textTage, params object[] arguments)
        {
            try
            {
                return string.Format(GameMaster.World.Translation.GetByTextTag(textTage), arguments);
            }
            catch (Exception e)
            {
                return HandleFormatException(textTage, e);
            }
        }

        /// <summary>
        /// Logs the exception message, or an empty string when no exception is given, and returns
        /// the tag itself. A formatting failure therefore shows the raw tag name on screen rather
        /// than blank text.
        /// </summary>
        private static string HandleFormatException(string tag, Exception e)
        {
            GLog.Warning("cannot format lexicon tag: " + tag, new object[] { e != null ? e.Message : string.Empty });
            return tag;
        }

        /// <summary>
        /// Same flow as the string overload. On failure it falls back to the enum member's name via
        /// ToString, because there is no tag string to return.
        /// </summary>
        public static string Get(LexiconTags key, params object[] arguments)
        {
            try
            {
                return string.Format(GameMaster.World.Translation.Get(key), arguments);
            }
            catch (Exception e)
            {
                return HandleFormatException(key.ToString(), e);
            }
        }

        /// <summary>
        /// Checks with ContainsKey, then reads with the indexer. A missing quality gives an empty
        /// string and, unlike most lookups here, logs nothing.
        /// </summary>
        public static string GetItemQuality(GearItem.ItemQuality quality)
        {
            return ItemQuality.ContainsKey(quality) ? Get(ItemQuality[quality]) : string.Empty;
        }

        /// <summary>
        /// Same pattern as GetItemQuality: an unmapped skill gives an empty string with no warning.
        /// </summary>
        public static string GetHeroSkill(HeroCharacteristics.Skill skillType)
        {
            return SkillKeys.ContainsKey(skillType) ? Get(SkillKeys[skillType]) : string.Empty;
        }

        /// <summary>
        /// Picks a template tag for each passive effect type and formats it with value as argument
        /// {0}. The float is formatted by string.Format using the current culture unless the
        /// template gives its own format.
        /// </summary>
        public static string GetPassiveEffectAction(Battle.PassiveEffectType effectType, float value)
        {
            switch (effectType)
            { 
				case Battle.PassiveEffectType.DodgePct:
					return GetByTextTag("T_SKILL_ACTION_DOGE_PER", value);
                case Battle.PassiveEffectType.ActiveSkillsValuePct:
					return GetByTextTag("T_SKILL_ACTION_ACTIVE_SKILLS_VALUE_PER", value);
                case Battle.PassiveEffectType.AOECritPct:
					return GetByTextTag("T_SKILL_ACTION_AOE_CIRT_PER", value);
                case Battle.PassiveEffectType.ProlongWait:
					return GetByTextTag("T_SKILL_ACTION_PROLONG_WAIT", value);
                case Battle.PassiveEffectType.DefensePct:
					return GetByTextTag("T_SKILL_ACTION_DEFENSE_PER", value);
                case Battle.PassiveEffectType.DebuffAoeDamagePct:
					return GetByTextTag("T_SKILL_ACTION_DEBUFF_AOE_DAMAGE_PER", value);
                case Battle.PassiveEffectType.DebuffAoeDefensePct:
					return GetByTextTag("T_SKILL_ACTION_DEBUFF_AOE_DEFENSE_PER", value);
                case Battle.PassiveEffectType.DebuffAoeMagicPct:
					return GetByTextTag("T_SKILL_ACTION_DEBUFF_AOE_MAGIC_PER", value);
                case Battle.PassiveEffectType.HitAllPct:
					return GetByTextTag("T_SKILL_ACTION_HIT_ALL_PER", value);
                case Battle.PassiveEffectType.HitMeleePct:
					return GetByTextTag("T_SKILL_ACTION_HIT_MELEE_PER", value);
                case Battle.PassiveEffectType.HitMagicPct:
					return GetByTextTag("T_SKILL_ACTION_HIT_MAGIC_PER", value);
                case Battle.PassiveEffectType.RedAllPct:
					return GetByTextTag("T_SKILL_ACTION_RED_ALL_PER", value);
                case Battle.PassiveEffectType.RedMeleePct:
					return GetByTextTag("T_SKILL_ACTION_RED_MELEE_PER", value);
                
                case Battle.PassiveEffectType.RedMagicPct:
					return GetByTextTag("T_SKILL_ACTION_RED_MAGIC_PER", value);
                 case Battle.PassiveEffectType.MeleCritChancePct:
					return GetByTextTag("T_SKILL_ACTION_MELEE_CRIT_CHANCE_PER", value);
                 case Battle.PassiveEffectType.RedMeleeCritHitPct:
					return GetByTextTag("T_SKILL_ACTION_RED_MELEE_CRIT_HIT_PER", value);
                 case Battle.PassiveEffectType.ReviveOnceWithHealthPct:
					return GetByTextTag("T_SKILL_ACTION_REVIVE_ONCE_WITH_HEALTH_PCT", value);
                case Battle.PassiveEffectType.HealPct:
                    return GetByTextTag("T_SKILL_ACTION_HEAL_PCT", value);
                case Battle.PassiveEffectType.HealVal:
                    return GetByTextTag("T_SKILL_ACTION_HEAL_VAL", value);
                case Battle.PassiveEffectType.DamagePct:
                    return GetByTextTag("T_SKILL_ACTION_DAMAGE_PCT", value);
                case Battle.PassiveEffectType.MagicPct:
                    return GetByTextTag("T_SKILL_ACTION_MAGIC_PCT", value);
                case Battle.PassiveEffectType.AddActionPoints:
                    return GetByTextTag("T_SKILL_ACTION_ADD_ACTION_POINTS", value);
                // None is the expected "no effect" case, so it returns empty text without a
                // warning.
                case Battle.PassiveEffectType.None:
					return string.Empty;
            }

            // Reached only for effect types with no case above. They are logged and shown as "..."
            // so a missing entry is visible but does not break the layout.
            Log.Message(MessageType.Warning, "lexicon missing: " + effectType);
            return "...";
        }

        /// <summary>
        /// Gives short labels through a switch rather than a table. Any stat type other than these
        /// four returns an empty string without logging.
        /// </summary>
        public static string GetStatAbbreviation(GearItem.StatType statType)
        {
            switch (statType)
            {
                case GearItem.StatType.Health:
                    return GetByTextTag("T_HP");
                case GearItem.StatType.Attack:
                    return GetByTextTag("T_ATT");
                case GearItem.StatType.Defence:
                    return GetByTextTag("T_DEF");
                case GearItem.StatType.Magic:
                    return GetByTextTag("T_MAG");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the key in HeroStats and translates it. An unmapped stat is logged and returns
        /// an empty string.
        /// </summary>
        public static string GetHeroStat(HeroCharacteristics.Stat statType)
        {
            if (HeroStats.ContainsKey(statType))
                return Get(HeroStats[statType]);

            Log.Message(MessageType.Warning, "lexicon missing: " + statType);
            return string.Empty;
        }

        /// <summary>
        /// Maps each guild rank to its own title tag; the tag names do not follow the enum names,
        /// for example Member resolves through T_GUILD_RANK_KNIGHTS. Any other rank value is logged
        /// and returns an empty string.
        /// </summary>
        public static string GetGuildRank(GuildRankType type)
        {
            switch (type)
            {
                case GuildRankType.Member:
                    return GetByTextTag("T_GUILD_RANK_KNIGHTS");
                case GuildRankType.Officer:
                    return GetByTextTag("T_GUILD_RANK_DEPUTIES");
                case GuildRankType.Owner:
                    return GetByTextTag("T_GUILD_RANK_LORD_COMMANDER");
                default:
                    Log.Message(MessageType.Warning, "lexicon missing: " + type);
                    return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the subevent's key in EventTypesDict. A subevent type with no entry is logged
        /// and returns an empty string.
        /// </summary>
        public static string GetEventTitle(SubeventType type)
        {
            if (EventTypesDict.ContainsKey(type))
                return Get(EventTypesDict[type]);

            Log.Message(MessageType.Warning, "lexicon missing: " + type);
            return string.Empty;
        }

        /// <summary>
        /// Looks up StatShortcuts. A stat type outside the four mapped ones is logged and returns
        /// an empty string.
        /// </summary>
        public static string GetStatShortcut(GearItem.StatType statType)
        {
            if (StatShortcuts.ContainsKey(statType))
                return Get(StatShortcuts[statType]);

            Log.Message(MessageType.Warning, "lexicon missing: " + statType);
            return string.Empty;
        }

        /// <summary>
        /// Looks up BattleDifficulties. Any difficulty other than Normal, Hard or Hell is logged
        /// and returns an empty string.
        /// </summary>
        public static string GetDifficulty(BattleDifficulty difficulty)
        {
            if (BattleDifficulties.ContainsKey(difficulty))
                return Get(BattleDifficulties[difficulty]);

            Log.Message(MessageType.Warning, "lexicon missing: " + difficulty);
            return string.Empty;
        }

        /// <summary>
        /// Uses TryGetValue, so it needs one dictionary lookup instead of ContainsKey plus the
        /// indexer. Orb types with no entry are logged under their own message.
        /// </summary>
        public static string GetOrbType(GearItem.StatType orbType)
        {
            string lexiconTag;
            if (!OrbsTypesNames.TryGetValue(orbType, out lexiconTag))
            {
                Log.Message(MessageType.Warning, "lexicon missing orb type: " + orbType);
                return string.Empty;
            }

            return GetByTextTag(lexiconTag);
        }

        /// <summary>
        /// The null check has to come first, because Dictionary lookups throw ArgumentNullException
        /// for a null key. Both null and unknown strings are logged and give an empty string.
        /// </summary>
        public static string GetGuildAttribute(string type)
        {
            if (type == null)
            {
                Log.Message(MessageType.Warning, "null type requested for lexicon guild attributes");
                return string.Empty;
            }
            if (!GuildAttributesDict.ContainsKey(type))
            {
                Log.Message(MessageType.Warning, "Lexicon dont have guild attribute: "+type);
                return string.Empty;
            }
            return GetByTextTag(GuildAttributesDict[type]);
        }

        /// <summary>
        /// The parameter type resolves to the enum, while the body's EventBonusType refers to the
        /// dictionary field. A bonus type with no entry is logged and returns an empty string.
        /// </summary>
        public static string GetEventBonus(EventBonusType type)
        {
            if (!EventBonusType.ContainsKey(type))
            {
                Log.Message(MessageType.Warning, "Lexicon dont have event bonus: " + type);
                return string.Empty;
            }
            return GetByTextTag(EventBonusType[type]);
        }

        /// <summary>
        /// An unmapped slot returns an empty string in every case, but EquipSlot.None is treated as
        /// a normal "no slot" value and is not logged.
        /// </summary>
        public static string GetEquipSlot(GearItem.EquipSlot slot)
        {
            if (!EquipSlotsDict.ContainsKey(slot))
            {
                if (slot != GearItem.EquipSlot.None)
                    Log.Message(MessageType.Warning, "Lexicon dont have slot : " + slot);
                return string.Empty;
            }
            return GetByTextTag(EquipSlotsDict[slot]);
        }

        /// <summary>
        /// An unmapped place returns an empty string; a place other than Place.Unknown is also
        /// logged. Place.Unknown has its own entry in Places, so it still gets translated text.
        /// </summary>
        public static string GetPlace(Place place)
        {
            if (!Places.ContainsKey(place))
            {
                if (place != Place.Unknown)
                    Log.Message(MessageType.Warning, "Lexicon dont have place : " + place);
                return string.Empty;
            }
            return GetByTextTag(Places[place]);
        }

        /// <summary>
        /// Returns the fixed string from the DefenceType table without any translation lookup. An
        /// unmapped value is logged and returns an empty string.
        /// </summary>
        public static string GetDefenceType(DefenceType type)
        {
            if (DefenceType.ContainsKey(type))
                return DefenceType[type];

            Log.Message(MessageType.Warning, "lexicon missing: " + type);
            return string.Empty;
        }

        /// <summary>
        /// Builds the tag from the enum member's name in upper case, so there is no table to
        /// update. For example, a member named Xy would be looked up as I_DEF_TYPE_XY.
        /// </summary>
        public static string GetDefence(Battle.DefenseType defense)
        {
            return GetByTextTag("I_DEF_TYPE_" + defense.ToString().ToUpper());
        }

        /// <summary>
        /// Returns fixed upper-case names that are not translated. RegionType.USA is shown as
        /// "AMERICA", and any other region value is logged and returns an empty string.
        /// </summary>
        public static string GetRegion(RegionType region)
        {
            switch (region)
            {
                case RegionType.Unknown:
                    return "UNKNOWN";
                case RegionType.Veterans:
                    return "VETERANS";
                case RegionType.Europe:
                    return "EUROPE";
                case RegionType.USA:
                    return "AMERICA";
                case RegionType.Asia:
                    return "ASIA";
                default:
                    Log.Message(MessageType.Warning, "lexicon missing: " + region);
                    return string.Empty;
            }
        }

		/// <summary>
		/// The link text comes from the translation table, so it can differ for each language.
		/// </summary>
		public static string GetPrivacyPolicyURL()
        {
			return GetByTextTag("URL_PRIVACY_POLICY");
        }

		/// <summary>
		/// Like the privacy policy lookup, the text comes from the translation table and can differ
		/// for each language.
		/// </summary>
		public static string GetTermsOfServiceURL()
        {
			return GetByTextTag("URL_TERMS_OF_SERVICE");
        }

		/// <summary>
		/// Builds the tag from the subscription type and the client platform name, both in upper
		/// case, then formats it with price as {0}. For example, a type named Abc on a platform
		/// named Xyz would be looked up as I_POLICY_FOR_SUBSCRIPTION_ABC_XYZ. A formatting failure
		/// returns that built tag.
		/// </summary>
		public static string GetSubscriptionPolicy(SubscriptionType type, string price)
        {
            return GetByTextTag(string.Format("I_POLICY_FOR_SUBSCRIPTION_{0}_{1}",type.ToString().ToUpper(), Device.ClientPlatformName.ToUpper()), price);
        }
    }
}
