/*
 * Translates between the string codes (and a few integer codes) found in server data and the
 * client's enum values, with one static dictionary per vocabulary. Each public getter hands its
 * table and a fallback to one of two generic helpers. ValueFromData does a keyed lookup in the
 * direction the table is built. ValueFromInvertedData scans the table to go from a value back to
 * its key. On a miss both helpers return the caller's fallback and, while the shared
 * WarnAboutMissingData flag is set, log the unknown value; no member of this class modifies the
 * tables after initialization.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Store = Questland.Store;
using Results = Tornelia.Questland.Battle;
using Tornelia.Questland.Battle;

namespace Questland
{
    /// <summary>
    /// Every table is a static readonly field filled by a collection initializer, and each entry in
    /// it becomes an Add call. A duplicate key in any table therefore throws while the type
    /// initializes, and after that no member of this class can be used. Several keys may share one
    /// value; that only affects inverse lookups, which then have more than one candidate key.
    /// </summary>
    public static class ServerDictionary
    {
        /// <summary>
        /// One switch shared by every lookup in the class. Setting it to false stops the miss
        /// messages for all tables at once, but the helpers still return their fallbacks.
        /// </summary>
        public static bool WarnAboutMissingData = true;

        /// <summary>
        /// Keyed lookup used by almost every getter. It returns the stored value on a hit, and
        /// otherwise defaultValue plus an optional log. Example: GetBossStatus("claim") finds
        /// Killed, while GetBossStatus("dead") misses, logs, and returns Unkown.
        /// </summary>
        static TValue ValueFromData<TKey, TValue>(TKey name, Dictionary<TKey, TValue> data, TValue defaultValue = default(TValue))
        {
            // Filled by TryGetValue and read only when that call succeeds.
            TValue res;

            // The null checks run before TryGetValue, which throws on a null key. A null name or
            // null table is therefore treated as a plain miss. For value-type keys (the int and
            // enum-keyed tables) the name check always passes.
            if (data != null && name != null && data.TryGetValue(name, out res))
                return res;

            // The severity depends on the stored server type: Warning on Production, Error
            // everywhere else. The message carries the type being looked up and the key that was
            // missing, including a null key. The setting is read again on every miss.
            if (WarnAboutMissingData)
                Log.Message (GameplaySettings.StoredServerType.Get () == ServerType.Production ? MessageType.Warning : MessageType.Error, "unknown server value of type ", typeof(TValue), " value: ", name);

            // When a getter passes no fallback, the result is default(TValue): null for string
            // results and the zero value for enum results.
            return defaultValue;
        }

        /// <summary>
        /// Reverse lookup: it walks the table's pairs and returns the key of the first pair yielded
        /// whose value equals name. The cost grows with the table size, unlike the hashed forward
        /// lookup. Example: GetRegionName(RegionType.USA) returns "us". When several keys share the
        /// searched value, the key returned is whichever one the enumeration reaches first.
        /// </summary>
        static TKey ValueFromInvertedData<TKey, TValue>(TValue name, Dictionary<TKey, TValue> data, TKey defaultValue = default(TKey))
        {
            // For the enum values searched here, the null test is always true, so only a null
            // table skips the scan.
            if (data != null && name != null)
                foreach (var kvp in data.Each())
                    if (kvp.Value.Equals(name))
                        return kvp.Key;

            // The message names typeof(TKey), the type being returned, together with the value
            // that had no key.
            if (WarnAboutMissingData)
                Log.Message (GameplaySettings.StoredServerType.Get () == ServerType.Production ? MessageType.Warning : MessageType.Error, "unknown server value of type ", typeof(TKey), " value: ", name);

            return defaultValue;
        }

        /// <summary>
        /// Server confirmation modes. The "each" key maps to Always, so the server word and the
        /// enum member do not share a name.
        /// </summary>
        static readonly Dictionary<string, CraftConfirmationType> CraftConfirmationTypes = new Dictionary<string, CraftConfirmationType>
        {
            {"none", CraftConfirmationType.None},
            {"first", CraftConfirmationType.First},
            {"each", CraftConfirmationType.Always}
        };

        public static CraftConfirmationType GetCraftConfirmationType(string name)
        {
            // A null or unknown string gives None, the same result as "none", but a miss is also
            // logged.
            return ValueFromData(name, CraftConfirmationTypes, CraftConfirmationType.None);
        }

        public static Results.Warrior.Immunity GetWarriorImmunity(string type)
        {
            // WarriorImmunities is declared further down; static field initializers all run before
            // first use, so where the field sits in the file does not matter.
            return ValueFromData(type, WarriorImmunities, Results.Warrior.Immunity.None);
        }

        /// <summary>
        /// Both guild keys collapse to Guild. These are the same four keys that BossProfession
        /// uses, so one server boss string resolves both a type and a profession.
        /// </summary>
        static readonly Dictionary<string, BossType> BossTypes = new Dictionary<string, BossType>
        {
            {"mage", BossType.Mage},
            {"warrior", BossType.Warrior},
            {"guild_mage", BossType.Guild},
            {"guild_warrior", BossType.Guild},

        };

        public static BossType GetBossType(string type)
        {
            return ValueFromData(type, BossTypes, BossType.Unknown);
        }

        /// <summary>
        /// Mage and guild-mage keys give Magic, and warrior and guild-warrior keys give Attack.
        /// </summary>
        static readonly Dictionary<string, BossProffesion> BossProfession = new Dictionary<string, BossProffesion>
        {
            {"mage", BossProffesion.Magic},
            {"warrior", BossProffesion.Attack},
            {"guild_mage", BossProffesion.Magic},
            {"guild_warrior", BossProffesion.Attack},
        };

        public static BossProffesion GetBossProffesion(string type)
        {
            // No fallback is passed, so an unknown or null string yields the BossProffesion enum's
            // zero value.
            return ValueFromData(type, BossProfession);
        }

        /// <summary>
        /// The same two strings also appear in SpellEffects; the two tables are independent and
        /// return different enum types.
        /// </summary>
        static readonly Dictionary<string, Results.Warrior.Immunity> WarriorImmunities = new Dictionary<string, Results.Warrior.Immunity>
        {
            {"melee_hit", Results.Warrior.Immunity.Melee},
            {"magic_hit", Results.Warrior.Immunity.Magic},
        };

        /// <summary>
        /// The field has the same name as the BossStatus enum, so inside this class the enum's
        /// members are reached through the namespace-qualified name.
        /// </summary>
        static readonly Dictionary<string, BossStatus> BossStatus = new Dictionary<string, BossStatus>
        {
            {"alive", Questland.BossStatus.Living}, {"claim", Questland.BossStatus.Killed}, {"runaway", Questland.BossStatus.RanAway},
        };

        public static BossStatus GetBossStatus(string val)
        {
            return ValueFromData(val, BossStatus, Questland.BossStatus.Unkown);
        }

        /// <summary>
        /// Each value appears only once, so the reverse lookup in GetServerUsableItemTargetPlace
        /// has a single answer for every listed member.
        /// </summary>
        static readonly Dictionary<string, UsableItemTargetPlace> UsableItemTargetPlaces = new Dictionary<string, UsableItemTargetPlace>
        {
            {"city_craft", UsableItemTargetPlace.CityCraft},
            {"event_craft", UsableItemTargetPlace.EventCraft},
            {"none", UsableItemTargetPlace.None},
        };

        public static string GetServerUsableItemTargetPlace(UsableItemTargetPlace type)
        {
            // No fallback is passed, so a member not in the table returns a null string. Example:
            // CityCraft returns "city_craft".
            return ValueFromInvertedData (type, UsableItemTargetPlaces);
        }

        public static UsableItemTargetPlace GetUsableItemTargetPlace(string tag)
        {
            return ValueFromData(tag, UsableItemTargetPlaces, UsableItemTargetPlace.None);
        }

        /// <summary>
        /// This table is separate from BattleResults further down. That table maps to a different
        /// enum and has no "draw" entry.
        /// </summary>
        static readonly Dictionary<string, Results.BattleResultType> BattleResultTypes = new Dictionary<string, Results.BattleResultType>
        {
            {"lost", Results.BattleResultType.Lost},
            {"draw", Results.BattleResultType.Draw},
            {"win", Results.BattleResultType.Win}
        };

        /// <summary>
        /// The "league_unranked" key maps to Unranked; the other two keys map to the members their
        /// names suggest.
        /// </summary>
        static readonly Dictionary<string, PvpModeType> PvpBattleModes = new Dictionary<string, PvpModeType>
        {
            {"league", PvpModeType.League},
            {"winstreak", PvpModeType.WinStreak},
            {"league_unranked", PvpModeType.Unranked},
        };


        public static string GetGameplayScreenName(SceneSwitcher.GameplayScreen type)
        {
            // GameplayScreens holds a single pair, so only EventsPanelNew yields a name. Any other
            // screen returns null and is logged.
            return ValueFromInvertedData (type, GameplayScreens);
        }

        public static SceneSwitcher.GameplayScreen GetGameplayScreenType(string tag)
        {
            // Both an unknown tag and a null tag fall back to None.
            return ValueFromData(tag, GameplayScreens, SceneSwitcher.GameplayScreen.None);
        }

        public static RankingType GetRankingType(string tag)
        {
            // RankingTypes is declared below; an unmatched tag gives Unknown.
            return ValueFromData(tag, RankingTypes, RankingType.Unknown);
        }

        public static Results.BattleResultType GetBattleResultType(string tag)
        {
            return ValueFromData(tag, BattleResultTypes, Results.BattleResultType.Unknown);
        }

        public static string GetBattleResultName(Results.BattleResultType type)
        {
            // The fallback here is string.Empty rather than null, so an unlisted member such as
            // Unknown gives "" and a log entry.
            return ValueFromInvertedData(type, BattleResultTypes, string.Empty);
        }

        public static PvpModeType GetPvpMode(string tag)
        {
            return ValueFromData(tag, PvpBattleModes, PvpModeType.Unknown);
        }

        public static string GetPvpModeName(PvpModeType type)
        {
            // Like GetBattleResultName, an unlisted mode gives string.Empty, not null.
            return ValueFromInvertedData(type, PvpBattleModes, string.Empty);
        }

        public static QmarkType GetQmarkType(string tag)
        {
            return ValueFromData(tag, QmarkTypes, QmarkType.Unknown);
        }

        /// <summary>
        /// "heropower" maps to Power and "round_heropower" maps to HeroPower. GetRankingByType
        /// relies on each value appearing once.
        /// </summary>
        static readonly Dictionary<string, RankingType> RankingTypes = new Dictionary<string, RankingType>
        {
            {"heropower", RankingType.Power},
            {"round_heropower", RankingType.HeroPower},
            {"global_bosschallenge", RankingType.GlobalBossChallenge},
        };

        public static string GetRankingByType(RankingType type)
        {
            // No fallback is passed, so an unlisted ranking type returns null.
            return ValueFromInvertedData(type, RankingTypes);
        }

        /// <summary>
        /// Only a forward lookup exists for this table. Keys are compared ordinally and
        /// case-sensitively, so a server string must match a key character for character. Some
        /// keys, such as "forge_smelt" or "event_spend", repeat text used in Places or Features.
        /// Those are separate tables, and each one returns its own enum.
        /// </summary>
        static readonly Dictionary<string, QmarkType> QmarkTypes = new Dictionary<string, QmarkType>
        {
            {"reforge", QmarkType.ScreenReforge},
            {"bank_invest", QmarkType.ScreenBankInvest},
            {"bank_monthly", QmarkType.ScreenBankMonthly},
            {"bank_passive", QmarkType.ScreenBankPassive},
            {"chests", QmarkType.ScreenChestsPanel},
            {"collections", QmarkType.ScreenCollection},
            {"forge_craft", QmarkType.ScreenForgeCraft},
            {"forge_divide", QmarkType.ScreenForgeDivide},
            {"forge_extract", QmarkType.ScreenForgeExtract},
            {"forge_smelt", QmarkType.ScreenForgeSmelt},
            {"mailbox", QmarkType.ScreenInbox},
            {"docks", QmarkType.ScreenDocks},
            {"parts", QmarkType.ScreenPartsList},
            {"daily_tasks", QmarkType.ScreenQuestsDaily},
            {"earn_gems", QmarkType.ScreenQuestsEarnGems},
            {"quests", QmarkType.ScreenQuestsQuests},
            {"shop_normal", QmarkType.ScreenShopNormal},
            {"shop_premium", QmarkType.ScreenShopPremium},
            {"stage_list", QmarkType.PopupStageList},
            {"tavern_spin", QmarkType.ScreenTavernSpin},
            {"tavern", QmarkType.ScreenTavern},
            {"daily_login_rewards", QmarkType.PopupDailyLoginRewards},
            {"item_boost", QmarkType.PopupItemBoost},
            {"item_popup", QmarkType.PopupItemPopup},
            {"item_swap", QmarkType.PopupItemSwap},
            {"item_upgrade", QmarkType.PopupItemUpgrade},
            {"orb_enhance", QmarkType.PopupOrbEnhance},
            {"orb_popup", QmarkType.PopupOrbPopup},
            {"orb_swap", QmarkType.PopupOrbSwap},
            {"orb_upgrade", QmarkType.PopupOrbUpgrade},
            {"vip_status_buy", QmarkType.PopupVipStatusList},
            {"event_event_chest", QmarkType.EventChestBuy},
            {"event_craft", QmarkType.EventCraft},
            {"event_noob_week", QmarkType.EventNoobweek},
            {"event_shop", QmarkType.EventShopSale},
            {"event_spend", QmarkType.EventSpendPremium},
            {"event_spend_daily", QmarkType.EventSpendPremiumDaily},
            {"event_spin", QmarkType.EventSpinBuy},
            {"event_ranking", QmarkType.EventRanking},
            {"event_premium", QmarkType.EventTopup},
            {"event_premium_daily", QmarkType.EventTopupDaily},
            {"item_bonuses", QmarkType.PopupCombinedEffects},
            {"barbershop", QmarkType.ScreenBarbershop},
            {"event_starter_pack", QmarkType.EventStarterPack},
            {"ranking", QmarkType.PopupRankings},
            {"event_normal_chest", QmarkType.EventNormalChest},
            {"event_tavern_spin", QmarkType.EventTavernSpin},
            {"event_battle", QmarkType.EventBattleLoot},
            {"hero_profile", QmarkType.ScreenHeroProfile },
            {"event_chest_preview", QmarkType.PopupGearsPreview },
            {"league", QmarkType.League },
            {"bartershop_dailytask", QmarkType.BarterShopDailyTask },
            {"bartershop_event", QmarkType.BarterShopEvent },
            {"bartershop_journey", QmarkType.BarterShopJourney },
            {"bartershop_pvp", QmarkType.BarterShopPVP},
            {"pvp_leauge", QmarkType.PvpLeague },
            {"boss_challenge", QmarkType.BossChallenge },
        };

        /// <summary>
        /// These keys are the same suffixes that follow "bartershop_" in the QmarkTypes keys.
        /// </summary>
        static readonly Dictionary<string, BarterShopType> BarterShopTypes = new Dictionary<string, BarterShopType>
        {
            {"journey", BarterShopType.Journey},
            {"dailytask", BarterShopType.DailyTask},
            {"pvp", BarterShopType.PVP},
            {"event", BarterShopType.Event}
        };

        public static BarterShopType GetBarterShopType(string tag)
        {
            return ValueFromData(tag, BarterShopTypes, BarterShopType.Unknown);
        }

        static readonly Dictionary<string, GuildShopType> GuildShopTypes = new Dictionary<string, GuildShopType>
        {
            {"limited", GuildShopType.Limited},
            {"unlimited", GuildShopType.Unlimited},
        };

        public static GuildShopType GetGuildShopType(string tag)
        {
            // Unmatched tags fall back to None rather than to an Unknown member.
            return ValueFromData(tag, GuildShopTypes, GuildShopType.None);
        }

        static readonly Dictionary<string, SceneSwitcher.GameplayScreen> GameplayScreens = new Dictionary<string, SceneSwitcher.GameplayScreen>
        {
            {"events_new", SceneSwitcher.GameplayScreen.EventsPanelNew},
        };

        /// <summary>
        /// The numbered chest and spin keys map one-to-one onto numbered members. Two pairs of keys
        /// share a value: "merge_recipe" and "new_merge_recipes" both give Trade, and
        /// "chest_buy_event" and "chest_buy" both give ChestBuyEvent_OBSOLETE.
        /// </summary>
        static readonly Dictionary<string, SubeventType> SubeventTypes = new Dictionary<string, SubeventType>
        {
            {"spend_premium", SubeventType.SpendPremium},
            {"topup_premium", SubeventType.TopupPremium},
            {"spend_premium_daily", SubeventType.SpendPremiumDaily},
            {"topup_premium_daily", SubeventType.TopupPremiumDaily},
            {"noob_week", SubeventType.NoobWeek},
            {"chest_buy1", SubeventType.Chest1},
            {"chest_buy2", SubeventType.Chest2},
            {"chest_buy3", SubeventType.Chest3},
            {"chest_buy4", SubeventType.Chest4},
            {"chest_buy5", SubeventType.Chest5},
            {"chest_buy6", SubeventType.Chest6},
            {"chest_buy7", SubeventType.Chest7},
            {"chest_buy8", SubeventType.Chest8},
            {"chest_buy9", SubeventType.Chest9},
            {"chest_buy10", SubeventType.Chest10},
            {"spin_buy1", SubeventType.Spin1},
            {"spin_buy2", SubeventType.Spin2},
            {"spin_buy3", SubeventType.Spin3},
            {"spin_buy4", SubeventType.Spin4},
            {"spin_buy5", SubeventType.Spin5},
            {"shopping_mall", SubeventType.ShoppingMall},
            {"merge_recipe", SubeventType.Trade},
            {"new_merge_recipes", SubeventType.Trade},
            {"battle_loot", SubeventType.BattleLoot},
            {"battle_gold_per", SubeventType.BattleGold},
            {"battle_exp_per", SubeventType.BattleExperience},
            {"battle_itemexp_per", SubeventType.BattleItemUpgradeCurrency},
            {"shop_prices_per", SubeventType.ShopSale},
            {"new_shop_products", SubeventType.NewShopProducts},
            {"challenge_craft_tab", SubeventType.ChallengeCraft},

            // OBSOLETE
            {"spin_buy", SubeventType.SpinBuy_OBSOLETE},
            {"chest_buy_golden", SubeventType.ChestBuyGolden_OBSOLETE},
            {"chest_buy_event", SubeventType.ChestBuyEvent_OBSOLETE},
            {"chest_buy", SubeventType.ChestBuyEvent_OBSOLETE},
        };

        public static string GetSubeventByType(SubeventType type)
        {
            // For Trade or ChestBuyEvent_OBSOLETE the result is whichever of the two matching keys
            // the scan reaches first. A member that is not listed returns null.
            return ValueFromInvertedData(type, SubeventTypes);
        }

        /// <summary>
        /// This table is used only by GetSubeventFlowType, for the forward direction.
        /// </summary>
        static readonly Dictionary<string, SubeventFlowType> SubeventFlowTypes = new Dictionary<string, SubeventFlowType>
        {
            {"milestone", SubeventFlowType.Milestone},
            {"ranking", SubeventFlowType.Ranking},
        };

        public static SubeventType GetSubeventType(string tag)
        {
            return ValueFromData(tag, SubeventTypes, SubeventType.Unknown);
        }

        public static SubeventFlowType GetSubeventFlowType(string tag)
        {
            return ValueFromData(tag, SubeventFlowTypes, SubeventFlowType.Unknown);
        }

        static readonly Dictionary<string, SecretCodeResponseStatus> SecretCodeStatus = new Dictionary<string, SecretCodeResponseStatus>
        {
            {"ok", SecretCodeResponseStatus.Ok},
            {"fail", SecretCodeResponseStatus.Fail},
            {"already_used", SecretCodeResponseStatus.AlreadyUsed},
        };

        public static SecretCodeResponseStatus GetSecretCodeStatus(string serverName)
        {
            // A miss gives Unknown, so the caller can tell it apart from the server's "fail".
            return ValueFromData(serverName, SecretCodeStatus, SecretCodeResponseStatus.Unknown);
        }

        /// <summary>
        /// Several server names differ from the member names: "feet" gives Legs and "gloves" gives
        /// Hands. Both "rune" and "orb" give Glyphs. "pet" and "pet1" to "pet3" are four distinct
        /// slots.
        /// </summary>
        static readonly Dictionary<string, GearItem.EquipSlot> GearSlots = new Dictionary<string, GearItem.EquipSlot>
        {
            {"head", GearItem.EquipSlot.Head},
            {"chest", GearItem.EquipSlot.Chest},
            {"feet", GearItem.EquipSlot.Legs},
            {"main_hand", GearItem.EquipSlot.MainHand},
            {"off_hand", GearItem.EquipSlot.OffHand},
            {"ring", GearItem.EquipSlot.Ring},
            {"amulet", GearItem.EquipSlot.Amulet},
            {"gloves", GearItem.EquipSlot.Hands},
            {"pet", GearItem.EquipSlot.Pet},
            {"talisman", GearItem.EquipSlot.Talisman},
            {"potion", GearItem.EquipSlot.Potion},
            {"rune", GearItem.EquipSlot.Glyphs},
            {"orb", GearItem.EquipSlot.Glyphs},
            {"lockbox", GearItem.EquipSlot.Lockbox},
            {"usable", GearItem.EquipSlot.Usable},
            {"valuable", GearItem.EquipSlot.Valuable},
            {"giftbox", GearItem.EquipSlot.Giftbox},
            {"exactshard", GearItem.EquipSlot.ExactShard},
            {"guildbanner", GearItem.EquipSlot.GuildBanner},
            {"pet1", GearItem.EquipSlot.PetOne},
            {"pet2", GearItem.EquipSlot.PetTwo},
            {"pet3", GearItem.EquipSlot.PetThree},
        };

        public static GearItem.EquipSlot GearSlot(string serverName)
        {
            // An unlisted or null slot name gives Unknown.
            return ValueFromData(serverName, GearSlots, GearItem.EquipSlot.Unknown);
        }

        public static string GearSlot(GearItem.EquipSlot slot)
        {
            // The fallback is the text of Unknown's enum name, "Unknown", so the result is never
            // null. An unlisted slot, including Unknown itself, gives "Unknown". For Glyphs the
            // result is "rune" or "orb", whichever the scan reaches first.
            return ValueFromInvertedData(slot, GearSlots, GearItem.EquipSlot.Unknown.ToString());
        }

        public static List<string> GetAllServerSlots()
        {
            // A new list is built on every call, so a caller can change it without touching the
            // table. It holds all 22 keys, aliases included, so there are more names than distinct
            // slots.
            return new List<string>(GearSlots.Keys);
        }

        /// <summary>
        /// The "_p" keys map to the Plus members, and the server spells "artefact" where the enum
        /// has Artifact.
        /// </summary>
        static readonly Dictionary<string, GearItem.ItemQuality> ItemQuality = new Dictionary<string, GearItem.ItemQuality>
        {
            {"common", GearItem.ItemQuality.Common},
            {"uncommon", GearItem.ItemQuality.Uncommon},
            {"rare", GearItem.ItemQuality.Rare},
            {"epic", GearItem.ItemQuality.Epic},
            {"legendary", GearItem.ItemQuality.Legendary},
            {"legendary_p", GearItem.ItemQuality.LegendaryPlus},
            {"artefact", GearItem.ItemQuality.Artifact},
            {"artefact_p", GearItem.ItemQuality.ArtifactPlus},
            {"relic", GearItem.ItemQuality.Relic},
            {"relic_p", GearItem.ItemQuality.RelicPlus},
        };

        public static GearItem.ItemQuality GearItemQuality(string serverName)
        {
            return ValueFromData(serverName, ItemQuality, GearItem.ItemQuality.Unknown);
        }

        public static string GearItemQuality(GearItem.ItemQuality type)
        {
            // No fallback is passed, so an unlisted quality such as Unknown returns null.
            return ValueFromInvertedData(type, ItemQuality);
        }

        static readonly Dictionary<string, HeroBody.Element> BodyParts = new Dictionary<string, HeroBody.Element>
        {
            {"body", HeroBody.Element.Body},
            {"eyebrows", HeroBody.Element.Eyebrows},
            {"ears", HeroBody.Element.Ears},
            {"eyes", HeroBody.Element.Eyes},
            {"hair", HeroBody.Element.Hair},
            {"nose", HeroBody.Element.Nose},
            {"mouth", HeroBody.Element.Mouth},
            {"facialhair", HeroBody.Element.FacialHair},
            {"facespecial", HeroBody.Element.FaceSpecial},
        };

        public static HeroBody.Element GetBodyPart(string serverName)
        {
            // An unknown or null name gives Hair. The result cannot be told apart from a real
            // "hair" except through the logged miss.
            return ValueFromData(serverName, BodyParts, HeroBody.Element.Hair);
        }

        /// <summary>
        /// Keys are camelCase and matched case-sensitively. Several server names differ from the
        /// member names: "epicChestKey" gives GoldenChestKey, "forgePowder" gives ExtractPowder,
        /// and "battleEventEmblem" gives BattleEventMultiplierToken.
        /// </summary>
        static readonly Dictionary<string, GearItem.ItemEffect> ItemEffects = new Dictionary<string, GearItem.ItemEffect>
        {
            {"addEnergy", GearItem.ItemEffect.AddEnergy},
            {"addStamina", GearItem.ItemEffect.AddStamina},
            {"bankPoint", GearItem.ItemEffect.BankPoint},
            {"bronzeChestKey", GearItem.ItemEffect.BronzeChestKey},
            {"bronzeChestKeyPart", GearItem.ItemEffect.BronzeChestKeyPart},
            {"epicChestKey", GearItem.ItemEffect.GoldenChestKey},
            {"epicChestKeyPart", GearItem.ItemEffect.GoldenChestKeyPart},
            {"forgePowder", GearItem.ItemEffect.ExtractPowder},
            {"identify", GearItem.ItemEffect.Identify},
            {"lockboxKey", GearItem.ItemEffect.LockBoxKey},
            {"meditationCandle", GearItem.ItemEffect.MeditationCandle},
            {"shardArmor", GearItem.ItemEffect.ShardArmor},
            {"shardTrinket", GearItem.ItemEffect.ShardTrinket},
            {"shardWeapon", GearItem.ItemEffect.ShardWeapon},
            {"silverChestKey", GearItem.ItemEffect.SilverChestKey},
            {"silverChestKeyPart", GearItem.ItemEffect.SilverChestKeyPart},
            {"spinToken", GearItem.ItemEffect.SpinToken},
            {"trainingPill", GearItem.ItemEffect.TrainingPill},
            {"renewTokenSuperior", GearItem.ItemEffect.RenewTokenSuperior},
            {"renewTokenLesser", GearItem.ItemEffect.RenewTokenLesser},
            {"material", GearItem.ItemEffect.Material},
            {"collectionSeal", GearItem.ItemEffect.CollectionSeal},
            {"itemExp", GearItem.ItemEffect.ItemExperience},
            {"bartershopCurrency", GearItem.ItemEffect.BarterShopCurrency},
            {"addLeagueFights", GearItem.ItemEffect.LeagueFight},
            {"reforgeCurrency", GearItem.ItemEffect.ReforgeCurrency},
            {"orbEnhanceHp", GearItem.ItemEffect.OrbEnhanceHealth},
            {"orbEnhanceDamage", GearItem.ItemEffect.OrbEnhanceDamage},
            {"orbEnhanceDefence", GearItem.ItemEffect.OrbEnhanceDefence},
            {"battleEventBoss", GearItem.ItemEffect.BattleEventBoss},
            {"battleEvent", GearItem.ItemEffect.BattleEvent},
            {"battleEventLocations", GearItem.ItemEffect.BattleEventLocations},
            {"battleEventRanking", GearItem.ItemEffect.BattleEventRanking},
            {"battleEventShop", GearItem.ItemEffect.BattleEventShop},
            {"guildCurrency", GearItem.ItemEffect.GuildCurrency},
            {"battleEventEmblem", GearItem.ItemEffect.BattleEventMultiplierToken},
   
        };

        public static GearItem.ItemEffect GetItemEffect(string effect)
        {
            return ValueFromData(effect, ItemEffects, GearItem.ItemEffect.Unknown);
        }

        /// <summary>
        /// Holds only the lockbox and giftbox entries, each with the same slot that GearSlots gives
        /// for that key.
        /// </summary>
        static readonly Dictionary<string, GearItem.EquipSlot> TranslationSlots = new Dictionary<string, GearItem.EquipSlot>()
        {
            { "lockbox", GearItem.EquipSlot.Lockbox },
            { "giftbox", GearItem.EquipSlot.Giftbox },
        };

        static readonly Dictionary<string, HeroCharacteristics.Gender> Genders = new Dictionary<string, HeroCharacteristics.Gender>
        {
            {"male", HeroCharacteristics.Gender.Male}, {"female", HeroCharacteristics.Gender.Female},
        };

        public static string Gender(HeroCharacteristics.Gender heroGender)
        {
            // No fallback is passed, so a gender missing from the table returns null.
            return ValueFromInvertedData(heroGender, Genders);
        }

        public static HeroCharacteristics.Gender Gender(string genderName)
        {
            // Unknown or null strings fall back to Male.
            return ValueFromData(genderName, Genders, HeroCharacteristics.Gender.Male);
        }

        static readonly Dictionary<string, HeroCharacteristics.Race> Races = new Dictionary<string, HeroCharacteristics.Race>
        {
            {"human", HeroCharacteristics.Race.Human}, {"dwarf", HeroCharacteristics.Race.Dwarf}, {"elf", HeroCharacteristics.Race.Elf},
        };

        public static string Race(HeroCharacteristics.Race heroRace)
        {
            return ValueFromInvertedData(heroRace, Races);
        }

        public static HeroCharacteristics.Race Race(string raceName)
        {
            // Unknown or null strings fall back to Human.
            return ValueFromData(raceName, Races, HeroCharacteristics.Race.Human);
        }

        /// <summary>
        /// "chest" maps to FightingClass.Unknown, and "sorcerer" maps to Mage.
        /// </summary>
        static readonly Dictionary<string, HeroCharacteristics.FightingClass> Classes = new Dictionary<string, HeroCharacteristics.FightingClass>
        {
            {"chest", HeroCharacteristics.FightingClass.Unknown},
            {"warrior", HeroCharacteristics.FightingClass.Warrior},
            {"sorcerer", HeroCharacteristics.FightingClass.Mage},
            {"rogue", HeroCharacteristics.FightingClass.Rogue},
            {"hunter", HeroCharacteristics.FightingClass.Hunter}
        };

        public static string Class(HeroCharacteristics.FightingClass heroClass)
        {
            // Because Unknown appears as a value, Class(FightingClass.Unknown) returns "chest" and
            // logs nothing.
            return ValueFromInvertedData(heroClass, Classes);
        }

        public static HeroCharacteristics.FightingClass Class(string className)
        {
            // "chest" and an unrecognised name both give Unknown; only the unrecognised name is
            // logged.
            return ValueFromData(className, Classes, HeroCharacteristics.FightingClass.Unknown);
        }

        /// <summary>
        /// "agility" maps to Dexterity and "focus" maps to Concentration. Each member appears once,
        /// so the reverse lookup in Stat has a single answer.
        /// </summary>
        static readonly Dictionary<string, HeroCharacteristics.Stat> Stats = new Dictionary<string, HeroCharacteristics.Stat>
        {
            {"strength", HeroCharacteristics.Stat.Strength},
            {"intellect", HeroCharacteristics.Stat.Intellect},
            {"agility", HeroCharacteristics.Stat.Dexterity},
            {"luck", HeroCharacteristics.Stat.Luck},
            {"vitality", HeroCharacteristics.Stat.Vitality},
            {"focus", HeroCharacteristics.Stat.Concentration},
            {"hp", HeroCharacteristics.Stat.Health},
            {"dmg", HeroCharacteristics.Stat.Attack},
            {"def", HeroCharacteristics.Stat.Defense},
            {"magic", HeroCharacteristics.Stat.Magic},
        };

        public static string Stat(HeroCharacteristics.Stat statType)
        {
            return ValueFromInvertedData(statType, Stats);
        }

        public static HeroCharacteristics.Stat Stat(string statName)
        {
            // An unknown or null name gives Strength.
            return ValueFromData(statName, Stats, HeroCharacteristics.Stat.Strength);
        }

        /// <summary>
        /// Four keys ("damage", "damage_min", "damage_max", "dmg") give Attack, and two ("defence",
        /// "def") give Defence.
        /// </summary>
        static readonly Dictionary<string, GearItem.StatType> ItemStats = new Dictionary<string, GearItem.StatType>
        {
            {"defence", GearItem.StatType.Defence},
            {"damage", GearItem.StatType.Attack},
            {"damage_min", GearItem.StatType.Attack},
            {"damage_max", GearItem.StatType.Attack},
            {"dmg", GearItem.StatType.Attack},
            {"def", GearItem.StatType.Defence},
            {"hp", GearItem.StatType.Health},
            {"magic", GearItem.StatType.Magic},
        };

        public static string ItemStat(GearItem.StatType statType)
        {
            // Health gives "hp" and Magic gives "magic". Attack and Defence return whichever of
            // their several keys the scan reaches first, and an unlisted type returns null.
            return ValueFromInvertedData(statType, ItemStats);
        }

        public static GearItem.StatType ItemStat(string statName)
        {
            return ValueFromData(statName, ItemStats, GearItem.StatType.Unknown);
        }

        /// <summary>
        /// Shares some key text with ItemStats but maps to a different enum and adds dodge, crit,
        /// crit value and action point.
        /// </summary>
        static readonly Dictionary<string, EventBonusType> EventBonusTypes = new Dictionary<string, EventBonusType>()
        {
            {"defence", EventBonusType.Defence},
            {"damage", EventBonusType.Attack},
            {"hp", EventBonusType.Health},
            {"magic", EventBonusType.Magic},
            {"dodge", EventBonusType.Dodge},
            {"crit", EventBonusType.Crit},
            {"crit_val", EventBonusType.CritVal},
            {"action_point", EventBonusType.ActionPoint},
        };

        public static EventBonusType BonusType(string statName)
        {
            return ValueFromData(statName, EventBonusTypes, EventBonusType.Unknown);
        }

        /// <summary>
        /// Keys contain spaces, such as "user message", and must match exactly.
        /// </summary>
        static readonly Dictionary<string, MailType> MessageTypes = new Dictionary<string, MailType>
        {
            {"user message", MailType.UserMessage},
            {"pvp report", MailType.PVPReport},
            {"newsletter", MailType.Newsletter},
            {"reward", MailType.Reward},
        };

        public static MailType GetMessageType(string serverName)
        {
            return ValueFromData(serverName, MessageTypes, MailType.Unknown);
        }

        /// <summary>
        /// The "eventtask" key maps to QuestType.Event.
        /// </summary>
        static readonly Dictionary<string, QuestType> QuestTypes = new Dictionary<string, QuestType>
        {
            {"dailytask", QuestType.DailyTask},
            {"quest", QuestType.Quest},
            {"goal", QuestType.Goal},
            {"eventtask", QuestType.Event},
        };

        public static QuestType GetQuestType(string serverName)
        {
            return ValueFromData(serverName, QuestTypes, QuestType.Unknown);
        }

        /// <summary>
        /// Each numbered location has its own member. Both tower keys reuse Ruins.
        /// </summary>
        static readonly Dictionary<string, Results.BattleLocationType> BattleLocations = new Dictionary<string, Results.BattleLocationType>
        {
            {"ruins", Results.BattleLocationType.Ruins},
            {"ruins2", Results.BattleLocationType.Ruins2},
            {"forest", Results.BattleLocationType.Forest},
            {"forest2", Results.BattleLocationType.Forest2},
            {"cemetery", Results.BattleLocationType.Cemetery},
            {"cemetery2", Results.BattleLocationType.Cemetery2},
            {"swamp", Results.BattleLocationType.Swamp},
            {"swamp2", Results.BattleLocationType.Swamp2},
            {"desert", Results.BattleLocationType.Desert},
            {"desert2", Results.BattleLocationType.Desert2},
            {"volcano", Results.BattleLocationType.Volcano},
            {"volcano2", Results.BattleLocationType.Volcano2},
            {"volcano3", Results.BattleLocationType.Volcano3},
            {"winter", Results.BattleLocationType.Winter},
            {"winter2", Results.BattleLocationType.Winter2},
            {"island", Results.BattleLocationType.Island},
            {"island2", Results.BattleLocationType.Island2},
            {"island3", Results.BattleLocationType.Island3},
            {"canyon", Results.BattleLocationType.Canyon},
            {"canyon2", Results.BattleLocationType.Canyon2},
            {"shore", Results.BattleLocationType.Shore},
            {"shore2", Results.BattleLocationType.Shore2},
            {"cave", Results.BattleLocationType.Cave},
            {"cave2", Results.BattleLocationType.Cave2},
            {"jungle", Results.BattleLocationType.Jungle},
            {"jungle2", Results.BattleLocationType.Jungle2},
            {"jungle3", Results.BattleLocationType.Jungle3},
            {"tower_survival", Results.BattleLocationType.Ruins},
            {"tower_time_trial", Results.BattleLocationType.Ruins},
            {"event", Results.BattleLocationType.Event},
        };

        public static Results.BattleLocationType BattleLocation(string serverName)
        {
            // An unlisted name gives Custom along with a logged miss.
            return ValueFromData(serverName, BattleLocations, Results.BattleLocationType.Custom);
        }

        /// <summary>
        /// The only accessor is GetBattleMode, which turns a mode into its server string.
        /// </summary>
        static readonly Dictionary<string, BattleMode> BattleModes = new Dictionary<string, BattleMode>
        {
            {"normal", BattleMode.Normal}, {"auto", BattleMode.Auto},
        };

        public static string GetBattleMode(BattleMode mode)
        {
            // A mode other than Normal or Auto returns null.
            return ValueFromInvertedData(mode, BattleModes);
        }

        static readonly Dictionary<string, EventMode> EventModes = new Dictionary<string, EventMode>()
        {
            {"locations", EventMode.EventLocation},
            {"bosses", EventMode.Bosses},
        };

        public static EventMode GetEventModeType(string notParsedType)
        {
            return ValueFromData(notParsedType, EventModes, EventMode.Unknown);
        }

        /// <summary>
        /// The same order Normal, Hard, Hell is used by the integer table BattleDifficultyOrder.
        /// </summary>
        static readonly Dictionary<string, BattleDifficulty> BattleDifficulties = new Dictionary<string, BattleDifficulty>
        {
            {"normal", BattleDifficulty.Normal}, {"hard", BattleDifficulty.Hard}, {"hell", BattleDifficulty.Hell}
        };

        public static string GetBattleDifficulty(BattleDifficulty difficulty)
        {
            return ValueFromInvertedData(difficulty, BattleDifficulties);
        }

        public static BattleDifficulty GetBattleDifficultyFromString(string difficulty)
        {
            // An unmatched or null string gives Unknown.
            return ValueFromData(difficulty, BattleDifficulties, BattleDifficulty.Unknown);
        }

        static readonly Dictionary<string, BattleResult> BattleResults = new Dictionary<string, BattleResult>
        {
            {"win", BattleResult.Win}, {"lost", BattleResult.Lost}
        };

        public static string GetBattleResult(BattleResult result)
        {
            // Only Win and Lost are listed, so any other member returns null with a log.
            return ValueFromInvertedData(result, BattleResults);
        }

        /// <summary>
        /// "epic" maps to ChestGolden, and the other three keys map to the members their names
        /// suggest.
        /// </summary>
        static readonly Dictionary<string, ChestKind> ChestKinds = new Dictionary<string, ChestKind>
        {
            {"event", ChestKind.ChestEvent},
            {"epic", ChestKind.ChestGolden},
            {"silver", ChestKind.ChestSilver},
            {"bronze", ChestKind.ChestBronze}
        };

        public static ChestKind GetChestKind(string serverName)
        {
            return ValueFromData(serverName, ChestKinds, ChestKind.Unknown);
        }

        /// <summary>
        /// The "premium shop" key contains a space.
        /// </summary>
        static readonly Dictionary<string, DialogueType> Dialogues = new Dictionary<string, DialogueType>
        {
            {"shop", DialogueType.ItemShop},
            {"alchemylab", DialogueType.AlchemyLab},
            {"quests", DialogueType.Quests},
            {"tutorial", DialogueType.Tutorial},
            {"premium shop", DialogueType.PremiumShop},
        };

        public static string Dialogue(DialogueType type)
        {
            return ValueFromInvertedData(type, Dialogues);
        }

        public static DialogueType Dialogue(string serverName)
        {
            return ValueFromData(serverName, Dialogues, DialogueType.Unknown);
        }

        /// <summary>
        /// Two pairs of keys share a character: "queen" and "alchemist" both give Tara, and
        /// "villager" and "barnaby" both give Barnaby. Only the forward direction is read, so the
        /// duplicates cause no ambiguity. "commander" maps to Holger.
        /// </summary>
        static readonly Dictionary<string, NPCType> NpcTypes = new Dictionary<string, NPCType>
        {
            {"smith", NPCType.Blacksmith},
            {"goblin", NPCType.Goblin},
            {"commander", NPCType.Holger},
            {"miketenance", NPCType.MikeTenance},
            {"octomage", NPCType.Octomage},
            {"shadow", NPCType.Shadow},
            {"shadow_cloud", NPCType.ShadowCloud},
            {"queen", NPCType.Tara},
            {"weasel", NPCType.Weasel},
            {"ylmerin", NPCType.Ylmerin},
            {"barnaby", NPCType.Barnaby},
            {"zuulaman", NPCType.Zuulaman},
            {"prosperus", NPCType.ProsperusPaycash},
            {"alchemist", NPCType.Tara},
            {"villager", NPCType.Barnaby},
        };

        public static NPCType GetNPCType(string serverName)
        {
            return ValueFromData(serverName, NpcTypes, NPCType.Unknown);
        }

        /// <summary>
        /// "shop" and "forge" both give Forge, while "tavern" gives Shop.
        /// </summary>
        static readonly Dictionary<string, NPCBackgroundTypes> NpcBackgrounds = new Dictionary<string, NPCBackgroundTypes>
        {
            {"city", NPCBackgroundTypes.City},
            {"shop", NPCBackgroundTypes.Forge},
            {"forge", NPCBackgroundTypes.Forge},
            {"tavern", NPCBackgroundTypes.Shop},
        };

        public static NPCBackgroundTypes GetNPCBackground(string serverName)
        {
            return ValueFromData(serverName, NpcBackgrounds, NPCBackgroundTypes.Unknown);
        }

        /// <summary>
        /// Both "guild_join" and "guild_center" give GuildJoin; every other key has its own member.
        /// </summary>
        static readonly Dictionary<string, Place> Places = new Dictionary<string, Place>
        {
            {"arena", Place.Arena},
            {"bank", Place.Bank},
            {"barber", Place.BarberShop},
            {"bartershop_barrel", Place.BarterShopBarrel},
            {"bartershop_stamp", Place.BarterShopStamp},
            {"battle", Place.Battle},
            {"battle_energy", Place.BattleEnergy},
            {"battle_levelup", Place.BattleLevelUp},
            {"battle_location_stage", Place.BattleLocationStage},
            {"battle_location_stage_normal", Place.BattleLocationStage_Normal},
            {"battle_location_stage_hard", Place.BattleLocationStage_Hard},
            {"battle_location_stage_hell", Place.BattleLocationStage_Hell},
            {"battle_location_stage_loot", Place.BattleLocationStageLoot},
            {"battle_location_stage_loot_normal", Place.BattleLocationStageLoot_Normal},
            {"battle_location_stage_loot_hard", Place.BattleLocationStageLoot_Hard},
            {"battle_location_stage_loot_hell", Place.BattleLocationStageLoot_Hell},
            {"chest", Place.ChestShop},
            {"chest_premium", Place.ChestPremium},
            {"city", Place.City},
            {"event_enter", Place.EventEnter},
            {"event_trade", Place.EventTrade},
            {"forge", Place.Forge},
            {"forge_divide", Place.ForgeDivide},
            {"forge_extract", Place.ForgeExtract},
            {"forge_merge", Place.ForgeMerge},
            {"forge_smelt", Place.ForgeSmelt},
            {"forge_reforge", Place.ForgeReforge},
            {"guild", Place.Guild},
            {"hero", Place.Hero},
            {"hero_bonsues", Place.HeroBonsues},
            {"hero_collections", Place.HeroCollections},
            {"hero_gear", Place.HeroGear},
            {"hero_items", Place.HeroItems},
            {"hero_items_giftbox", Place.HeroItemsGiftbox},
            {"hero_items_keyparts", Place.HeroItemsKeyparts},
            {"hero_items_lockbox", Place.HeroItemsLockbox},
            {"hero_items_stew", Place.HeroItemsStew},
            {"hero_items_giftbox_orbbag", Place.HeroItemsGiftboxOrbBag},
            {"hero_items_giftbox_craftbox", Place.HeroItemsGiftboxCraftbox},
            {"hero_items_giftbox_partbox", Place.HeroItemsGiftboxPartbox},
            {"hero_items_giftbox_gearbox", Place.HeroItemsGiftboxGearbox},
            {"hero_items_giftbox_usablebox", Place.HeroItemsGiftboxUsablebox},
            {"hero_orbs", Place.HeroOrbs},
            {"hero_orbs_level_up", Place.HeroOrbsLevelUp},
            {"hero_parts", Place.HeroParts},
            {"hero_wear_orbs", Place.HeroWearOrbs},
            {"home", Place.Home},
            {"journey", Place.Journey},
            {"mail", Place.Mail},
            {"shop", Place.Shop},
            {"shop_normal", Place.ItemShop},
            {"shop_trade", Place.TradeShop},
            {"tavern", Place.Tavern},
            {"tavern_spin", Place.Spin},
            {"challenge_boss", Place.ChallengeBoss},
            {"event_battle", Place.EventBattle},
            {"battle_event_loot", Place.BattleEventLoot},
            {"guild_join", Place.GuildJoin},
            {"guild_donate", Place.GuildDonate},
            {"guild_tribute", Place.GuildTribute},
            {"chat_guild_send_gift", Place.GuildSendGift},
            {"guild_center", Place.GuildJoin},
            {"challenge_craft1", Place.EventChallengeCraft1},
            {"challenge_craft2", Place.EventChallengeCraft2},
            {"challenge_craft3", Place.EventChallengeCraft3},
            {"challenge_craft4", Place.EventChallengeCraft4},
            {"challenge_craft5", Place.EventChallengeCraft5},
            {"challenge_craft6", Place.EventChallengeCraft6},
            {"challenge_craft7", Place.EventChallengeCraft7},
            {"event_spend", Place.EventSpend},
            {"event_spend_daily", Place.EventSpendDaily},
            {"event_group1", Place.EventGroup1},
            {"event_group2", Place.EventGroup2},
            {"event_group3", Place.EventGroup3},
            {"event_group4", Place.EventGroup4},
            {"event_group5", Place.EventGroup5},
            {"event_group6", Place.EventGroup6},
            {"event_group7", Place.EventGroup7},
            {"event_group8", Place.EventGroup8},
            {"event_group9", Place.EventGroup9},
            {"event_group10", Place.EventGroup10},
            {"bartershop_event", Place.BarterShopEvent},
            {"battle_event_multipliers", Place.BattleEventMultipliers},
            {"battle_event_milestones", Place.BattleEventMilestones},
            {"quest_events", Place.QuestEvents},
            {"home_get_item", Place.HomeGetItem},

        };

        public static Place GetPlace(string serverName)
        {
            // An unlisted place name gives Unknown.
            return ValueFromData(serverName, Places, Place.Unknown);
        }

        /// <summary>
        /// This table runs the other way from most: the enum is the key and the server string is
        /// the value, so the forward helper yields the string.
        /// </summary>
        static readonly Dictionary<CheatQuestActions, string> CheatActions = new Dictionary<CheatQuestActions, string>()
        {
            {CheatQuestActions.Reset, "reset"},
            {CheatQuestActions.Truncate, "truncate"},
            {CheatQuestActions.Finish, "finish"},
            {CheatQuestActions.FinishCollect, "finish_collect"},
        };

        public static string GetCheatQuestAction(CheatQuestActions action)
        {
            // No fallback is passed, so an unlisted action returns null.
            return ValueFromData(action, CheatActions);
        }

        /// <summary>
        /// Keys mix digits and hyphens, for example "shop1", "shop3" and "stage-reward", and are
        /// matched exactly.
        /// </summary>
        static readonly Dictionary<string, ItemOrigin> ItemOrigins = new Dictionary<string, ItemOrigin>
        {
            {"hero", ItemOrigin.Hero},
            {"quest", ItemOrigin.Quest},
            {"battle", ItemOrigin.Battle},
            {"deleted", ItemOrigin.Deleted},
            {"shop1", ItemOrigin.ItemShop},
            {"shop3", ItemOrigin.PremiumShop},
            {"dailybonus", ItemOrigin.DailyBonus},
            {"levelup", ItemOrigin.LevelUp},
            {"chest", ItemOrigin.Chest},
            {"stage-reward", ItemOrigin.StageReward},
            {"dailypoints", ItemOrigin.DailyTasks},
            {"message", ItemOrigin.Messages},
            {"tower-reward", ItemOrigin.Tower},
            {"monthlycard", ItemOrigin.MonthlyCard},
            {"vipreward", ItemOrigin.VipReward},
            {"event", ItemOrigin.Event},
            {"ranking", ItemOrigin.Ranking},
        };

        public static ItemOrigin GetItemOrigin(string serverName)
        {
            return ValueFromData(serverName, ItemOrigins, ItemOrigin.Unknown);
        }

        /// <summary>
        /// Keys are capitalised and "Ghost Ship" contains a space; the lookup is case-sensitive, so
        /// "raft" does not match "Raft".
        /// </summary>
        static readonly Dictionary<string, ShipType> ServerShipTypes = new Dictionary<string, ShipType>
        {
            {"Raft", ShipType.Raft},
            {"Weidling", ShipType.Weidling},
            {"Sloop", ShipType.Sloop},
            {"Drakkar", ShipType.Drakkar},
            {"Galley", ShipType.Galley},
            {"Trireme", ShipType.Trireme},
            {"Ketch", ShipType.Ketch},
            {"Galleon", ShipType.Galleon},
            {"Tallship", ShipType.Tallship},
            {"Ghost Ship", ShipType.GhostShip},

        };

        public static ShipType GetShipType(string serverName)
        {
            // The fallback Boat is not among the table's values, so getting Boat always means the
            // name was not found.
            return ValueFromData(serverName, ServerShipTypes, ShipType.Boat);
        }

        /// <summary>
        /// As with BossStatus, the field has the same name as its enum, so enum members are written
        /// namespace-qualified.
        /// </summary>
        static readonly Dictionary<string, ShopType> ShopType = new Dictionary<string, ShopType>
        {
            {"items", Questland.ShopType.Item}, {"premium", Questland.ShopType.Premium},
        };

        public static string GetShopName(ShopType shopType)
        {
            // No fallback is passed, so Unknown or any unlisted shop type returns null.
            return ValueFromInvertedData(shopType, ShopType);
        }

        public static ShopType GetShopType(string serverName)
        {
            return ValueFromData(serverName, ShopType, Questland.ShopType.Unknown);
        }

        /// <summary>
        /// Keys are digit strings. Example: GetEnhanceBonus("3") gives Mega, and "0" gives Unknown
        /// with a log.
        /// </summary>
        static readonly Dictionary<string, CraftingEnhanceBonus> EnhnceBonus = new Dictionary<string, CraftingEnhanceBonus>
        {
            {"1", CraftingEnhanceBonus.Normal}, {"2", CraftingEnhanceBonus.Super}, {"3", CraftingEnhanceBonus.Mega}
        };

        public static CraftingEnhanceBonus GetEnhanceBonus(string serverName)
        {
            return ValueFromData(serverName, EnhnceBonus, CraftingEnhanceBonus.Unknown);
        }

        /// <summary>
        /// Here "0" is Normal and "1" is Super, unlike EnhnceBonus, where Normal is "1".
        /// </summary>
        static readonly Dictionary<string, GlyphUpgradeBonus> UpgradeBonus = new Dictionary<string, GlyphUpgradeBonus>
        {
            {"0", GlyphUpgradeBonus.Normal}, {"1", GlyphUpgradeBonus.Super}
        };

        public static GlyphUpgradeBonus GetUpgradeBonus(string serverName)
        {
            // GetUpgradeBonus("2") misses and gives Unknown.
            return ValueFromData(serverName, UpgradeBonus, GlyphUpgradeBonus.Unknown);
        }

        static readonly Dictionary<string, ItemUpgradeBonus> ItemUpgradeStatus = new Dictionary<string, ItemUpgradeBonus>
        {
            {"0", ItemUpgradeBonus.Normal}, {"1", ItemUpgradeBonus.Super}
        };

        public static ItemUpgradeBonus GetItemUpgradeBonus(string serverName)
        {
            return ValueFromData(serverName, ItemUpgradeStatus, ItemUpgradeBonus.Unknown);
        }

        /// <summary>
        /// Integer positions 0 to 2 for the three difficulties. Example: index 1 gives Hard, while
        /// 3 or -1 gives Unknown.
        /// </summary>
        static readonly Dictionary<int, BattleDifficulty> BattleDifficultyOrder = new Dictionary<int, BattleDifficulty>
        {
            {0, BattleDifficulty.Normal}, {1, BattleDifficulty.Hard}, {2, BattleDifficulty.Hell}
        };

        public static BattleDifficulty GetBattleDifficultyByOrder(int index)
        {
            return ValueFromData(index, BattleDifficultyOrder, BattleDifficulty.Unknown);
        }

        public static int GetBattleDifficultyOrder(BattleDifficulty difficulty)
        {
            // Example: Hell gives 2. A difficulty not in the table gives the fallback 0, the same
            // number as Normal.
            return ValueFromInvertedData(difficulty, BattleDifficultyOrder, 0);
        }

        /// <summary>
        /// Digit strings "0" to "4" for where an item is equipped.
        /// </summary>
        static readonly Dictionary<string, GearItem.EquipedPlace> ItemEquippedPlaces = new Dictionary<string, GearItem.EquipedPlace>
        {
            {"0", GearItem.EquipedPlace.None},
            {"1", GearItem.EquipedPlace.Hero},
            {"2", GearItem.EquipedPlace.Collection1},
            {"3", GearItem.EquipedPlace.Collection2},
            {"4", GearItem.EquipedPlace.Collection3}
        };

        public static GearItem.EquipedPlace ItemEquippedPlace(string serverName)
        {
            // An unknown string gives None, the same result as "0".
            return ValueFromData(serverName, ItemEquippedPlaces, GearItem.EquipedPlace.None);
        }

        /// <summary>
        /// The mirror of ItemEquippedPlaces. ItemEquipPlace(ItemEquippedPlace(s)) gives back s for
        /// "0" to "4" only while both tables list the same pairs.
        /// </summary>
        static readonly Dictionary<GearItem.EquipedPlace, string> CollectionNames = new Dictionary<GearItem.EquipedPlace, string>
        {
            {GearItem.EquipedPlace.None, "0"},
            {GearItem.EquipedPlace.Hero, "1"},
            {GearItem.EquipedPlace.Collection1, "2"},
            {GearItem.EquipedPlace.Collection2, "3"},
            {GearItem.EquipedPlace.Collection3, "4"}
        };

        public static string ItemEquipPlace(GearItem.EquipedPlace place)
        {
            // The fallback "0" is None's string.
            return ValueFromData(place, CollectionNames, "0");
        }

        public static GearItem.EquipSlot GetDescriptionSlot(string slot)
        {
            // Only "lockbox" and "giftbox" resolve here. Example: "head" gives Unknown, although
            // GearSlot("head") gives Head.
            return ValueFromData(slot, TranslationSlots, GearItem.EquipSlot.Unknown);
        }

        /// <summary>
        /// The numbers 2 to 4 match the strings ItemEquippedPlaces uses for Collection1 to
        /// Collection3.
        /// </summary>
        static readonly Dictionary<CollectionsType, int> CollectionTypes = new Dictionary<CollectionsType, int>
        {
            {CollectionsType.Collection1, 2},
            {CollectionsType.Collection2, 3},
            {CollectionsType.Collection3, 4}
        };

        public static int CollectionTypeToNumber(CollectionsType type)
        {
            // A type not in the table returns 0.
            return ValueFromData(type, CollectionTypes, 0);
        }

        static readonly Dictionary<string, Store.RewardType> OfferRewardTypes = new Dictionary<string, Store.RewardType>
        {
            {"gold", Store.RewardType.Gold},
            {"premium", Store.RewardType.Premium},
            {"item", Store.RewardType.Item},
            {"energy", Store.RewardType.Energy},
        };

        public static Store.RewardType GetOfferRewardType(string serverName)
        {
            // An unknown or null string falls back to Item.
            return ValueFromData(serverName, OfferRewardTypes, Store.RewardType.Item);
        }

        static readonly Dictionary<string, Store.SaleType> SaleTypes = new Dictionary<string, Store.SaleType>
        {
            {"normal", Store.SaleType.Normal},
            {"flash_sale", Store.SaleType.Flash},
            {"special_offer", Store.SaleType.Special},
        };

        public static Store.SaleType GetSaleType(string serverName)
        {
            // An unknown string falls back to Normal.
            return ValueFromData(serverName, SaleTypes, Store.SaleType.Normal);
        }

        /// <summary>
        /// Several server names differ from the member names: "journey" gives Docks, "train" gives
        /// HeroTrain, and "mini_events" gives QuestEvents.
        /// </summary>
        static readonly Dictionary<string, FeatureType> Features = new Dictionary<string, FeatureType>
        {
            { "journey", FeatureType.Docks },
            { "train", FeatureType.HeroTrain },
            { "quests_dailytasks", FeatureType.DailyTasks },
            { "city_gearshop", FeatureType.GearShop },
            { "city_bank", FeatureType.Bank },
            { "city_tavern", FeatureType.Tavern },
            { "city_barbershop", FeatureType.BarberShop },
            { "city_tradeshop", FeatureType.TradeShop },
            { "forge_smelt", FeatureType.Smelt },
            { "forge_extract", FeatureType.Extract },
            { "forge_divide", FeatureType.Divide },
            { "forge_merge", FeatureType.Merge },
            { "item_boost", FeatureType.ItemBoost },
            { "collection1", FeatureType.Collection1 },
            { "collection2", FeatureType.Collection2 },
            { "collection3", FeatureType.Collection3 },
            { "arena", FeatureType.Arena },
            {"tower_boss",FeatureType.TowerBoss},
            {"tower_dailydemon",FeatureType.DailyDemon},
            {"tower_dailydungeon",FeatureType.DailyDungeon},
            {"tower_powertrial",FeatureType.PowerTrial},
            {"tower_survival",FeatureType.Survival},
            {"orbs", FeatureType.Orbs},
            { "secret_code", FeatureType.SecretCode },
            { "city_barrelshop", FeatureType.CityBarrelShop },
            { "city_stampshop", FeatureType.CityStampShop},
            { "forge_reforge", FeatureType.ForgeReforge},
            { "battle_hard", FeatureType.BattleHard },
            { "battle_hell", FeatureType.BattleHell},
            { "guild", FeatureType.Guild },
            { "boss_challenge", FeatureType.BossChallenge },
            { "raid", FeatureType.Raid },
            { "pets", FeatureType.Pets },
            { "mini_events", FeatureType.QuestEvents }

        };

        public static FeatureType GetFeatureType(string name)
        {
            return ValueFromData(name, Features, FeatureType.Unknown);
        }

        /// <summary>
        /// Both "guild_donate" and "guild_tribute" give GuildDonate. "u_giftbox" gives
        /// UniversalChest.
        /// </summary>
        static readonly Dictionary<string, RewardOrigin> RewardOrigins = new Dictionary<string, RewardOrigin>
        {
            { "autobattle", RewardOrigin.Autobattle },
            { "boss", RewardOrigin.Boss },
            { "chest", RewardOrigin.Chest },
            { "extract", RewardOrigin.Extract },
            { "giftbox", RewardOrigin.Giftbox },
            { "levelup", RewardOrigin.LevelUp },
            { "lockbox", RewardOrigin.Lockbox },
            { "merge", RewardOrigin.Merge },
            { "parts", RewardOrigin.Parts },
            { "premium_shop", RewardOrigin.PremiumShop },
            { "renew", RewardOrigin.Renew },
            { "smelt", RewardOrigin.Smelt },
            { "spin", RewardOrigin.Spin },
            { "usable", RewardOrigin.Usable },
            { "console", RewardOrigin.Console },
            { "tavern_energy", RewardOrigin.TavernEnergy },
            { "secretcode", RewardOrigin.SecretCode },
            { "stage_stars", RewardOrigin.StageStars },
            { "challenge_craft", RewardOrigin.ChallengeCraft },
            { "u_giftbox", RewardOrigin.UniversalChest },
            { "boss_challenge", RewardOrigin.BossChallenge },
            { "guild_donate", RewardOrigin.GuildDonate },
            { "guild_tribute", RewardOrigin.GuildDonate },
            { "boss_guild", RewardOrigin.BossGuild },
            { "shop", RewardOrigin.Shop },
            { "guild_shop", RewardOrigin.GuildShop },
            { "milestone", RewardOrigin.Milestone },

        };

        public static RewardOrigin GetRewardOrigin(string name)
        {
            return ValueFromData(name, RewardOrigins, RewardOrigin.Unknown);
        }

        /// <summary>
        /// Keys are full store product identifiers, matched whole and case-sensitively. Each sale
        /// variant has its own member.
        /// </summary>
        static readonly Dictionary<string, Store.ProductType> ProductStoreTypes = new Dictionary<string, Store.ProductType>
        {
            {"com.tornelia.questland.gems_1", Store.ProductType.Gems1},
            {"com.tornelia.questland.gems_2", Store.ProductType.Gems2},
            {"com.tornelia.questland.gems_3", Store.ProductType.Gems3},
            {"com.tornelia.questland.gems_4", Store.ProductType.Gems4},
            {"com.tornelia.questland.gems_5", Store.ProductType.Gems5},
            {"com.tornelia.questland.gems_6", Store.ProductType.Gems6},
            {"com.tornelia.questland.gems_7", Store.ProductType.Gems7},
            {"com.tornelia.questland.gems_8", Store.ProductType.Gems8},
            {"com.tornelia.questland.monthly_card_2", Store.ProductType.MonthlyCard},
            {"com.tornelia.questland.monthly_card_2_sale", Store.ProductType.MonthlyCardSale},
            {"com.tornelia.questland.starter_pack", Store.ProductType.StarterPack},
            {"com.tornelia.questland.starter_pack_sale", Store.ProductType.StarterPackSale},
            {"com.tornelia.questland.mid_pack", Store.ProductType.MidPack},
            {"com.tornelia.questland.mid_pack_sale", Store.ProductType.MidPackSale},
            {"com.tornelia.questland.special_offer_1", Store.ProductType.SpecialOffer1},
            {"com.tornelia.questland.offer_s1", Store.ProductType.OfferS1},
            {"com.tornelia.questland.offer_s2", Store.ProductType.OfferS2},
            {"com.tornelia.questland.offer_s3", Store.ProductType.OfferS3},
            {"com.tornelia.questland.offer_s5", Store.ProductType.OfferS5},
            {"com.tornelia.questland.offer_s8", Store.ProductType.OfferS8},
            {"com.tornelia.questland.offer_s10", Store.ProductType.OfferS10},
            {"com.tornelia.questland.offer_s15", Store.ProductType.OfferS15},
            {"com.tornelia.questland.offer_s20", Store.ProductType.OfferS20},
            {"com.tornelia.questland.offer_s25", Store.ProductType.OfferS25},
            {"com.tornelia.questland.offer_s30", Store.ProductType.OfferS30},
            {"com.tornelia.questland.offer_s50", Store.ProductType.OfferS50},
            {"com.tornelia.questland.offer_s70", Store.ProductType.OfferS70},
            {"com.tornelia.questland.offer_s100", Store.ProductType.OfferS100},
            {"com.tornelia.questland.subscription_1", Store.ProductType.AutoRenewableSubscription_1},
        };

        public static Store.ProductType GetPremiumStoreProductType(string name)
        {
            // An unlisted identifier gives Unknown.
            return ValueFromData(name, ProductStoreTypes, Store.ProductType.Unknown);
        }


        /// <summary>
        /// Keys mix hyphens, spaces and underscores and must match exactly.
        /// </summary>
        static readonly Dictionary<string, Store.TransactionResult> TransactionResults = new Dictionary<string, Store.TransactionResult>
        {
            {"ok", Store.TransactionResult.Ok},
            {"communication-error", Store.TransactionResult.CommunicationError},
            {"no response", Store.TransactionResult.NoResponse},
            {"product not found", Store.TransactionResult.ProductNotFound},
            {"empty_in_app", Store.TransactionResult.EmptyProductList},
        };

        public static Store.TransactionResult GetStoreTransactionResult(string name)
        {
            return ValueFromData(name, TransactionResults, Store.TransactionResult.Unknown);
        }

        static readonly Dictionary<string, Platform> Platforms = new Dictionary<string, Platform>
        {
            {"ios", Platform.iOS},
            {"android", Platform.Android},
        };

        public static Platform GetPlatform(string serverName)
        {
            // Any platform string other than "ios" or "android" gives Unsupported.
            return ValueFromData(serverName, Platforms, Platform.Unsupported);
        }

        public static string GetPlatformGraphicName(Platform platform)
        {
            // Unsupported and any other unlisted platform return null.
            return ValueFromInvertedData(platform, Platforms);
        }

        static readonly Dictionary<string, GraphicsQuality> GraphicsQualities = new Dictionary<string, GraphicsQuality>()
        {
            {"sd", GraphicsQuality.SD},
            {"hd", GraphicsQuality.HD},
        };

        public static GraphicsQuality GetGraphicsQuality(string serverName)
        {
            // An unknown string falls back to SD, the same as "sd".
            return ValueFromData(serverName, GraphicsQualities, GraphicsQuality.SD);
        }

        public static string GetGraphicsQualityName(GraphicsQuality quality)
        {
            // No fallback is passed, so an unlisted quality returns null.
            return ValueFromInvertedData(quality, GraphicsQualities);
        }

        /// <summary>
        /// Accepts only the long names. Example: GetCollectionStatType("dmg") gives Unknown, while
        /// ItemStat("dmg") gives Attack.
        /// </summary>
        static readonly Dictionary<string, GearItem.StatType> CollectionStatType = new Dictionary<string, GearItem.StatType>
        {
            {"magic", GearItem.StatType.Magic},
            {"hp", GearItem.StatType.Health},
            {"defence", GearItem.StatType.Defence},
            {"damage", GearItem.StatType.Attack},
        };

        public static GearItem.StatType GetCollectionStatType(string serverName)
        {
            return ValueFromData(serverName, CollectionStatType, GearItem.StatType.Unknown);
        }

        /// <summary>
        /// The two battle-event boss keys give separate attack and magic members.
        /// </summary>
        static readonly Dictionary<string, WarriorAI> WarriorAIs = new Dictionary<string, WarriorAI>()
        {
            {"mob_boss", WarriorAI.MobBoss},
            {"mob_campaign", WarriorAI.MobCampaign},
            {"mob_campaign_boss", WarriorAI.MobCampaignBoss},
            {"player_attacker", WarriorAI.PlayerAttacker},
            {"player_defender", WarriorAI.PlayerDefender},
            {"player_campaign", WarriorAI.PlayerCampaign},
            {"mob_boss_battle_event_warrior", WarriorAI.BattleEventBossAttack},
            {"mob_boss_battle_event_mage", WarriorAI.BattleEventBossMagic},
            {"player_event_boss", WarriorAI.PlayerEventBoss},
        };

        public static WarriorAI GetWarriorAI(string serverName)
        {
            return ValueFromData(serverName, WarriorAIs, WarriorAI.Unknown);
        }

        static readonly Dictionary<string, SpellTargetType> SpellTargets = new Dictionary<string, SpellTargetType>()
        {
            {"self", SpellTargetType.Self},
            {"enemy", SpellTargetType.Enemy},
            {"all_enemies", SpellTargetType.AllEnemies},
            {"friend_boss", SpellTargetType.FriendBoss},
            {"friend_minions", SpellTargetType.FriendMinion},
            {"friend_lowhpp", SpellTargetType.FriendLowHP},
        };

        public static SpellTargetType GetSpellTarget(string serverName)
        {
            // An unmatched target falls back to None.
            return ValueFromData(serverName, SpellTargets, SpellTargetType.None);
        }

        /// <summary>
        /// "leach_heal_per" gives LeachHeal, and "ressurection" gives Ressurect.
        /// </summary>
        static readonly Dictionary<string, SpellEffectType> SpellEffects = new Dictionary<string, SpellEffectType>()
        {
            {"melee_hit", SpellEffectType.MeleeHit},
            {"magic_hit", SpellEffectType.MagicHit},
            {"heal", SpellEffectType.Heal},
            {"stun", SpellEffectType.Stun},
            {"ressurection", SpellEffectType.Ressurect},
            {"leach_heal_per", SpellEffectType.LeachHeal},
        };

        public static SpellEffectType GetSpellEffect(string serverName)
        {
            return ValueFromData(serverName, SpellEffects, SpellEffectType.None);
        }

        /// <summary>
        /// Keys ending in "_per" give the Pct members and "heal_val" gives HealVal. "add_ap" gives
        /// AddActionPoints.
        /// </summary>
        static readonly Dictionary<string, PassiveEffectType> PassiveEffects = new Dictionary<string, PassiveEffectType>()
        {
            {"dodge_per", PassiveEffectType.DodgePct},
            {"heal_per", PassiveEffectType.HealPct},
            {"heal_val", PassiveEffectType.HealVal},
            {"damage_per", PassiveEffectType.DamagePct},
            {"active_skills_value_per", PassiveEffectType.ActiveSkillsValuePct},
            {"aoe_crit_per", PassiveEffectType.AOECritPct},
            {"revive_once_with_hp_per", PassiveEffectType.ReviveOnceWithHealthPct},
            {"prolong_wait", PassiveEffectType.ProlongWait},
            {"defense_per", PassiveEffectType.DefensePct},
            {"debuff_aoe_damage_per", PassiveEffectType.DebuffAoeDamagePct},
            {"debuff_aoe_defense_per", PassiveEffectType.DebuffAoeDefensePct},
            {"debuff_aoe_magic_per", PassiveEffectType.DebuffAoeMagicPct},
            {"hit_all_per", PassiveEffectType.HitAllPct},
            {"hit_melee_per", PassiveEffectType.HitMeleePct},
            {"hit_magic_per", PassiveEffectType.HitMagicPct},
            {"red_all_per", PassiveEffectType.RedAllPct},
            {"red_melee_per", PassiveEffectType.RedMeleePct},
            {"red_magic_per", PassiveEffectType.RedMagicPct},
            {"melee_crit_chance_per", PassiveEffectType.MeleCritChancePct},
            {"red_melee_crit_hit_per", PassiveEffectType.RedMeleeCritHitPct},
            {"magic_per", PassiveEffectType.MagicPct},
            {"add_ap", PassiveEffectType.AddActionPoints},

        };

        public static PassiveEffectType GetPassiveEffect(string serverName)
        {
            // An unmatched name gives None.
            return ValueFromData(serverName, PassiveEffects, PassiveEffectType.None);
        }

        /// <summary>
        /// Some triggers have their thresholds in the key, such as "hp_below_20per". Others use an
        /// N form whose number is not part of this string.
        /// </summary>
        static readonly Dictionary<string, PassiveTriggerType> PassiveTriggers = new Dictionary<string, PassiveTriggerType>
        {
            {"persistent", PassiveTriggerType.Persistent},
            {"hp_below_20per", PassiveTriggerType.HPBelow20Pct},
            {"hp_below_30per", PassiveTriggerType.HPBelow30Pct},
            {"on_hp_drop_20_per", PassiveTriggerType.OnHPDrop20Pct},
            {"on_hp_drop_30_per", PassiveTriggerType.OnHPDrop30Pct},
            {"me_killed", PassiveTriggerType.MeKilled},
            {"enemy_killed", PassiveTriggerType.EnemyKilled},
            {"hit_melee", PassiveTriggerType.HitMelee},
            {"use_skill_damage", PassiveTriggerType.UseSkillDamage},
            {"use_skill_aoe", PassiveTriggerType.UseSkillAOE},
            {"use_skill_heal", PassiveTriggerType.UseSkillHeal},
            {"hp_below_n_per", PassiveTriggerType.HPBelowNPct},
            {"hp_above_n_per", PassiveTriggerType.HPAboveNPct},
            {"after_n_turns", PassiveTriggerType.AfterNTurns},
            {"before_n_turns", PassiveTriggerType.BeforeNTurns},
            {"every_n_turns", PassiveTriggerType.EveryNTurns},
        };

        public static PassiveTriggerType GetPassiveTrigger(string serverName)
        {
            return ValueFromData(serverName, PassiveTriggers, PassiveTriggerType.None);
        }

        /// <summary>
        /// "eu" gives Veterans and "eu2" gives Europe, so GetRegionName(Europe) returns "eu2".
        /// </summary>
        static readonly Dictionary<string, RegionType> RegionTypes = new Dictionary<string, RegionType>
        {
            {"eu", RegionType.Veterans},
            {"eu2", RegionType.Europe},
            {"us", RegionType.USA},
            {"as", RegionType.Asia}
        };

        public static string GetRegionName(RegionType region)
        {
            // Every listed region has exactly one key, and an unlisted region returns null.
            return ValueFromInvertedData(region, RegionTypes);
        }

        public static RegionType GetRegionType(string serverName)
        {
            return ValueFromData(serverName, RegionTypes, RegionType.Unknown);
        }

        /// <summary>
        /// Each part of a banner has its own key.
        /// </summary>
        static readonly Dictionary<string, GearItem.BannerPart> BannerParts = new Dictionary<string, GearItem.BannerPart>()
        {
            {"shape", GearItem.BannerPart.Shape},
            {"shape_color1", GearItem.BannerPart.ShapeColor1},
            {"shape_color2", GearItem.BannerPart.ShapeColor2},
            {"crown", GearItem.BannerPart.Crown},
            {"symbol", GearItem.BannerPart.Symbol},
            {"symbol_color", GearItem.BannerPart.SymbolColor},
        };

        public static GearItem.BannerPart GetBannerPart(string serverName)
        {
            return ValueFromData(serverName, BannerParts, GearItem.BannerPart.Unknown);
        }

        /// <summary>
        /// "usable_giftbox_lockbox" has its own member, separate from "usable".
        /// </summary>
        static readonly Dictionary<string, GearItem.ItemGroup> ItemGroups = new Dictionary<string, GearItem.ItemGroup>
        {
            {"part", GearItem.ItemGroup.Part},
            {"orb", GearItem.ItemGroup.Orb},
            {"wearable", GearItem.ItemGroup.Wearable},
            {"usable", GearItem.ItemGroup.Usable},
            {"usable_giftbox_lockbox", GearItem.ItemGroup.UsableGiftboxLockbox},
        };

        public static GearItem.ItemGroup ItemGroup(string serverName)
        {
            return ValueFromData(serverName, ItemGroups, GearItem.ItemGroup.Unknown);
        }

        static readonly Dictionary<string, DropRatesData.ExtraDropRateType> ExtraDropRatesType = new Dictionary<string, DropRatesData.ExtraDropRateType>()
        {
            {"item", DropRatesData.ExtraDropRateType.Item},
            {"loot", DropRatesData.ExtraDropRateType.Loot},
        };

        public static DropRatesData.ExtraDropRateType ExtraDropRateType(string serverName)
        {
            // An unmatched name gives Unknown.
            return ValueFromData(serverName, ExtraDropRatesType, DropRatesData.ExtraDropRateType.Unknown);
        }
    }
}
