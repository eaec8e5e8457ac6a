/*
 * Reads a hero's server payload, a string-keyed dictionary, into a HeroData record, then pushes
 * the result out to settings, chat, timers, analytics and the event bus. ParseData walks the
 * top-level keys with the Parser base helpers (TryParseType, TryParseEnum, TryParseFromList,
 * ConvertToDict, ConvertToList). It goes down into nested dictionaries for attributes, face and
 * the two collections, and into positional lists for league, event chest and spin data. Every
 * timer value read successfully raises a flag in _updateTimers, and NotifyFinished later hands
 * that same array to the hero's activity. The constructor flag decides whether the parser targets
 * GameMaster.Hero and whether the post-parse notifications run at all.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    /// <summary>
    /// Parser specialised for Hero targets with HeroData storage; the constants below are the exact
    /// payload keys, matched as written, so changing a value stops that field from being read.
    /// </summary>
    public class HeroParser : Parser<Hero, HeroData>
    {
        #region Constants

        /// <summary>
        /// Protected, unlike the other keys, so derived parsers can look up the id key as well.
        /// </summary>
        protected const string TAG_USER_ID = "id";
        private const string TAG_USER_NAME = "name";
        private const string TAG_USER_GENDER = "sex";
        private const string TAG_USER_RACE = "race";
        private const string TAG_USER_CLASS = "class";
        private const string TAG_USER_LEVEL = "level";
        private const string TAG_USER_EXP = "exp";
        /// <summary>
        /// Read into IsPartialData; ParseData stores the flag but reads the same set of keys
        /// whether it is set or not.
        /// </summary>
        private const string TAG_PARTIAL_DATA = "part";
        private const string TAG_USER_EXP_NEXT = "exp_next";
        /// <summary>
        /// The server key for the previous-level experience threshold is "exp_now"; it fills
        /// ExperiencePreviousLevel, while the current experience comes from "exp".
        /// </summary>
        private const string TAG_USER_EXP_PREV = "exp_now";
        private const string TAG_USER_ENERGY = "energy";
        private const string TAG_USER_STAMINA = "stamina";
        private const string TAG_USER_PREMIUM = "premium";
        /// <summary>
        /// The key is matched character for character against the payload, so its spelling must
        /// stay exactly as the server sends it.
        /// </summary>
        private const string TAG_USER_NEXT_JOURNEYS = "nextJouneysTime";
        private const string TAG_USER_JOURNEY_REWARD = "journeyReward";
        private const string TAG_USER_ATTRIBUTES = "attributes";
        private const string TAG_USER_ATTRIBUTES_HERO_POWER = "heropower";
        private const string TAG_USER_ATTRIBUTES_BASE = "base";
        private const string TAG_USER_ATTRIBUTES_TRAINED = "trained";
        private const string TAG_USER_ATTRIBUTES_ITEMS = "items";
        private const string TAG_USER_ATTRIBUTES_CONSUMABLES = "consumables";
        private const string TAG_USER_ATTRIBUTES_PRICE = "nextPrice";
        private const string TAG_USER_ATTRIBUTES_ARMOR = "armor";
        /// <summary>
        /// "dmg", "def" and the "hp" key below are read from the attributes dictionary into the
        /// attack, defence and health stat fields.
        /// </summary>
        private const string TAG_USER_ATTRIBUTES_ATTACK = "dmg";
        private const string TAG_USER_ATTRIBUTES_DEFENSE = "def";
        private const string TAG_USER_ATTRIBUTES_HEALTH = "hp";
        private const string TAG_USER_ATTRIBUTES_MAGIC = "magic";
        private const string TAG_USER_ATTRIBUTES_REDUCTION = "reduction";
        private const string TAG_USER_ATTRIBUTES_DAMAGE = "damage";
        private const string TAG_USER_ATTRIBUTES_DAMAGE_MIN = "min";
        private const string TAG_USER_ATTRIBUTES_DAMAGE_MAX = "max";
        private const string TAG_USER_ATTRIBUTES_CRITICAL_CHANCE = "critchance";
        private const string TAG_USER_ATTRIBUTES_CRITICAL_DAMAGE = "critval";
        /// <summary>
        /// Distinct from "def": "defence" fills Defence and "defence_chance" fills DefenceChance,
        /// both inside the attributes dictionary.
        /// </summary>
        private const string TAG_USER_ATTRIBUTES_DEFENCE = "defence";
        private const string TAG_USER_ATTRIBUTES_DEFENCE_CHANCE = "defence_chance";
        private const string TAG_USER_ATTRUBUTES_DODGE = "dodge";
        private const string TAG_USER_ATTRUBUTES_SKILL_POWER = "skill_power";
        private const string TAG_USER_SHIP_ID = "ship";
        private const string TAG_USER_SHIP_RENT_TIME_LEFT = "shipRentSecondsLeft";
        /// <summary>
        /// Same key as TAG_USER_ATTRIBUTES_HEALTH, so the single "hp" entry of the attributes
        /// dictionary is parsed twice, once into MaxHp and once into HealthStat.
        /// </summary>
        private const string TAG_USER_ATTRIBUTES_HP = "hp";
        private const string TAG_USER_FACE = "face";
        private const string TAG_USER_BODY_HAIR = "hair";
        private const string TAG_USER_BODY_EYES = "eyes";
        private const string TAG_USER_BODY_EYEBROWS = "eyebrows";
        private const string TAG_USER_BODY_MOUTH = "mouth";
        private const string TAG_USER_BODY_NOSE = "nose";
        private const string TAG_USER_BODY_FACESPECIAL = "facespecial";
        private const string TAG_USER_BODY_FACIAL_HAIR = "facialhair";
        private const string TAG_USER_BODY_COLOR = "skin_color";
        private const string TAG_USER_BODY_HAIR_COLOR = "hair_color";
        private const string TAG_USER_PRICE_HERO_SAVE = "priceSave";
        private const string TAG_USER_MAX_INVENTORY = "maxInventorySize";
        private const string TAG_USER_MAX_RUNES_INVENTORY = "maxInventoryGlyphs";

        private const string TAG_USER_NEXT_CHEST_GOLD = "next_chest_gold";
        private const string TAG_USER_NEXT_CHEST_BRONZE = "next_chest_bronze";
        private const string TAG_USER_NEXT_CHEST_SILVER = "next_chest_silver";
        private const string TAG_USER_NEXT_CHEST_EVENT = "next_chest_event";
        /// <summary>
        /// Holds a list rather than a single time: positions 0 to 9 feed the ten per-chest
        /// timestamps, while TAG_USER_NEXT_CHEST_EVENT is one value.
        /// </summary>
        private const string TAG_USER_NEXT_CHESTS_EVENT = "next_chests_event";
        /// <summary>
        /// A five-element list read by position into the Spin1 to Spin5 entries of
        /// FreeEventSpinsAmount.
        /// </summary>
        private const string TAG_FREE_EVENT_5_SPINS = "free_event_5spins";
        /// <summary>
        /// Same five-position layout as free_event_5spins, filling EventSpinMultipliers instead.
        /// </summary>
        private const string TAG_EVENT_SPINS_MULTIPLIERS = "mul_event_5spins";

        private const string TAG_USER_NEXT_DAILYBONUS = "next_dailybonus";
        private const string TAG_HERO_DAILYBONUS_TAKEN = "dailybonus_taken";


        private const string TAG_USER_NEXT_AUTO_BATTLE = "next_stage_autobattle";
        private const string TAG_USER_DAILYQUEST_RESET = "dailyquests_reset";

        private const string TAG_USER_VIP_STATUS = "vip_status";
        private const string TAG_USER_PURCHASED_PREMIUM = "premium_purchased";
        private const string TAG_USER_DAILY_TASKS_POINTS = "dailytasks_points";
        private const string TAG_USER_ENERGY_RENEW_USED = "energy_renew_used";

        private const string TAG_USER_UNREAD_MESSAGES = "unread_messages";
        private const string TAG_LAST_SURVIVAL_RESULT = "last_survival_result";
        private const string TAG_LAST_POWERTRIAL_RESULT = "last_powertrial_result";
        private const string TAG_USER_MONTHLY_CARD_EXPIRE = "monthlycard_expire";
        private const string TAG_USER_JOURNEY_RELOADS_DONE = "journey_reloads_done";
        private const string TAG_USER_ITEM_SHOP_RELOADS_DONE = "shop1_reloads_done";
        private const string TAG_USER_TUTORIAL_STEP = "tutorial_step";

        private const string TAG_IS_EVENT_ACTIVE = "is_event";

        private const string TAG_NEXT_ENERGY_RENEW = "next_energy_renew";
        private const string TAG_NEXT_EVENT_MAP_TICKET = "next_battleevent_tickets_renew";
        private const string TAG_NEXT_STAMINA_RENEW = "next_stamina_renew";
        private const string TAG_USER_STAMINA_RENEW_USED = "stamina_renew_used";

        private const string TAG_USER_SECRET_CODE = "secret_code";
        private const string TAG_USER_SECRET_CODES_BY_OTHER = "secret_codes_byothers";
        private const string TAG_USER_SECRET_CODES_BY_ME = "secret_codes_byme";

        private const string TAG_USER_ADS_VIEWED = "watch_ads_viewed";
        private const string TAG_USER_ENERGY_ADS_VIEWED = "energy_watchads_used";

        private const string TAG_FREE_NORMAL_SPINS = "free_normal_spins";
        private const string TAG_FREE_EVENT_SPINS = "free_event_spins";
        private const string TAG_PREMIUM_NORMAL_SPINS = "premium_normal_spins";

        private const string TAG_HERO_LEAGUE = "pvp_league";
        private const string TAG_LEAGUE_ADV_TAKEN = "league_adv_taken";
        private const string TAG_HERO_UNRANKED_FIGHT_WINS = "unranked_wins";
        private const string TAG_HERO_LEAGUE_RENEW_USED = "league_renew_used";
        private const string TAG_HERO_LEAGUE_FIGHTS_LEFT = "league_fights";

        private const string TAG_USER_BATTLEX10_USED = "battle_x10_used";
        private const string TAG_USER_DAILYTASKS_TAKEN = "dailytasks_taken";

        private const string TAG_USER_LANGUAGE = "lang";

        /// <summary>
        /// Two separate collection dictionaries; ParseData maps them to Collections indices 0 and 1
        /// through ParseCollection.
        /// </summary>
        private const string TAG_COLLECTION_1 = "collection1";
        private const string TAG_COLLECTION_2 = "collection2";
        private const string TAG_COLLECTION_UPGRADED_SLOTS = "unlocked_slots";
        private const string TAG_COLLECTION_SLOTS_VALUES = "slots_upg";

        private const string TAG_USER_CHEST_DRAW_EVENT = "chest_event_leg";
        /// <summary>
        /// A list, unlike chest_event_leg: one integer per event chest, read by position into
        /// NextLegendaryDrawInEventChests.
        /// </summary>
        private const string TAG_USER_CHESTS_DRAW_EVENT = "chests_event_leg";
        private const string TAG_USER_CHEST_DRAW_GOLD = "chest_gold_leg";

        private const string TAG_USER_ENERGY_BUY_USED = "energy_buy_used";

        private const string TAG_NEXT_FIGHTPOINTS_RENEW = "next_fightpoints_renew";
        private const string TAG_LEAGUE_LOST_FIGHTS = "league_lost_fights";

        private const string TAG_CH_BOSS_ENERGY = "ch_boss_energy";

        private const string TAG_SPECIAL_OFFER_SWITCH = "special_offer_old";

        private const string TAG_JOURNEY_WATCHADS_USED = "journey_watchads_used";
        private const string TAG_SPIN_WATCHADS_USED = "spin_watchads_used";
        private const string TAG_BANK_WATCHADS_USED = "bank_watchads_used";

        private const string TAG_USER_GENDER_CHANGES_LEFT = "sex_changes";
        private const string TAG_USER_NAME_CHANGES_LEFT = "nick_changes";

        private const string TAG_OPTIONS = "options";

        private const string TAG_INDEX_POINTS = "idxp";

        private const string TAG_GUILD_TREASURE_BITS = "guild_treasure_bits";

        private const string TAG_FAME_POINTS = "fame_pts";
        private const string TAG_FAME_LEVEL = "fame_lvl";
        private const string TAG_PREV_ACTIVE = "prev_active";
        private const string TAG_EXISTS_DAYS = "exists_days";

        #endregion

        /// <summary>
        /// Temporary holder for one primary stat while its nested server dictionary is read;
        /// ParseData copies its values into the per-stat arrays of HeroData and then drops it.
        /// </summary>
        class UserAttribute
        {
            public HeroCharacteristics.Stat StatType;
            public int BaseStat;
            public int TrainedStat;
            public int ItemStat;
            public int ConsumableStat;
            /// <summary>
            /// Upgrade prices for successive points above BaseStat: element j is the price of level
            /// BaseStat + j + 1.
            /// </summary>
            public List<int> Price=new List<int>();
        }

        /// <summary>
        /// Fixed at construction. True targets GameMaster.Hero and enables both the timer flag
        /// reset and NotifyFinished. False makes GetTargetObject return null and NotifyFinished
        /// return at once.
        /// </summary>
        private readonly bool _useMainHero;

        /// <summary>
        /// Shared between ParseData and NotifyFinished: one flag per timer slot, set when the
        /// matching time field parsed. Indices come from TimerType casts and one literal 24, and
        /// any index of 62 or more throws IndexOutOfRangeException.
        /// </summary>
        readonly bool[] _updateTimers = new bool[62];

        /// <summary>
        /// Default construction targets the main hero.
        /// </summary>
        public HeroParser()
        {
            _useMainHero = true;
        }

        /// <summary>
        /// Passing false lets the same parsing fill a HeroData without touching the global hero or
        /// running the post-parse side effects.
        /// </summary>
        public HeroParser(bool useMainHero)
        {
            _useMainHero = useMainHero;
        }

        /// <summary>
        /// Reads one primary stat's sub-dictionary, found under the server name
        /// ServerDictionary.Stat gives for that stat, and appends it to result. A stat is appended
        /// only when both its sub-dictionary and its nextPrice list exist. Otherwise result is left
        /// as it was, and that stat's entries in HeroData keep their earlier values.
        /// </summary>
        void ReadAttribytes(Dictionary<string, object> allAttributes,HeroCharacteristics.Stat stat,List<UserAttribute> result)
        {
            UserAttribute att = new UserAttribute();
            att.StatType = stat;
            string statAttributeOnServer = ServerDictionary.Stat(stat);
            Dictionary<string, object> attributes = ConvertToDict(statAttributeOnServer, allAttributes);
            if (attributes == null)
                return;
            TryParseType(TAG_USER_ATTRIBUTES_BASE, attributes, ref att.BaseStat);
            TryParseType(TAG_USER_ATTRIBUTES_TRAINED, attributes, ref att.TrainedStat);
            TryParseType(TAG_USER_ATTRIBUTES_ITEMS, attributes, ref att.ItemStat);
            TryParseType(TAG_USER_ATTRIBUTES_CONSUMABLES, attributes, ref att.ConsumableStat);
            List<object> price = ConvertToList(TAG_USER_ATTRIBUTES_PRICE, attributes);
            if (price == null)
                return;
            List<int> convertedPrice = new List<int>();
            // Each price arrives as an untyped object and is converted to int one element at a
            // time.
            for (int i = 0, count = price.Count; i < count; ++i)
                convertedPrice.Add(Converter.ConvertToObject<int>(price[i]));
            att.Price = convertedPrice;
            result.Add(att);
        }
        #region Internal data parsing

        /// <summary>
        /// Returns the global hero only in main-hero mode; otherwise null, which NotifyFinished
        /// never reaches because it returns first in that mode.
        /// </summary>
        public override Hero GetTargetObject()
        {
            return _useMainHero ? GameMaster.Hero : null;
        }

        /// <summary>
        /// Does nothing: the target comes only from GetTargetObject and cannot be replaced from
        /// outside.
        /// </summary>
        public override void SetTargetObject(Hero obj)
        {
        }

        /// <summary>
        /// Fills storage field by field from the top-level payload. Nested blocks (league list,
        /// event chest and spin lists, attributes, face, collections) are skipped whole when their
        /// container is missing, leaving those parts of storage as they were. Timer fields also
        /// record in _updateTimers which timers this payload changed.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, HeroData storage)
        {
            // Flags are cleared only in main-hero mode, so that when NotifyFinished passes the
            // array on, it reflects just this payload. In the other mode NotifyFinished never
            // reads it.
            if (_useMainHero)
                for (int i = 0; i < _updateTimers.Length; i++)
                    _updateTimers[i] = false;

            // Stamped on every parse, before any field is read, whether or not the payload carries
            // anything.
            storage.UpdateTimestamp = Timer.Timestamp();

            TryParseType(TAG_SPECIAL_OFFER_SWITCH, data, ref storage.SpecialOfferSwitchOldNew);

            TryParseType(TAG_USER_ID, data, ref storage.Id);
            TryParseType(TAG_PARTIAL_DATA, data, ref storage.IsPartialData);
            TryParseType(TAG_USER_NAME, data, ref storage.Name);
            // TryParseEnum translates the server value through the given ServerDictionary mapping
            // before storing the enum.
            TryParseEnum(TAG_USER_GENDER, data, ref storage.Gender, ServerDictionary.Gender);
            TryParseEnum(TAG_USER_RACE, data, ref storage.Race, ServerDictionary.Race);
            TryParseEnum(TAG_USER_CLASS, data, ref storage.FightingClass, ServerDictionary.Class);
            TryParseType(TAG_USER_LEVEL, data, ref storage.Level);
            TryParseType(TAG_USER_EXP, data, ref storage.Experience);
            TryParseType(TAG_USER_EXP_NEXT, data, ref storage.ExperienceNextLevel);
            TryParseType(TAG_USER_EXP_PREV, data, ref storage.ExperiencePreviousLevel);
            TryParseType(TAG_USER_ENERGY, data, ref storage.Energy);
            TryParseType(TAG_USER_STAMINA, data, ref storage.Stamina);
            // The basic currency key is written inline here rather than as a constant; it fills
            // MoneyBasic.
            TryParseType("gold", data, ref storage.MoneyBasic);
            TryParseType(TAG_USER_PREMIUM, data, ref storage.MoneyPremium);
            TryParseType(TAG_USER_GENDER_CHANGES_LEFT, data, ref storage.GenderChangesLeft);
            TryParseType(TAG_USER_NAME_CHANGES_LEFT, data, ref storage.NameChangesLeft);
            TryParseType(TAG_OPTIONS, data, ref storage.Options);


            #region Chest
            // Each timer value that parses marks its TimerType slot so NotifyFinished rebuilds
            // that timer; a value absent from the payload leaves its slot false after the reset
            // above.
            if (TryParseType(TAG_USER_NEXT_CHEST_GOLD, data, ref storage.NextFreeGoldChestTime))
                _updateTimers[(int)TimerType.ChestGold] = true;
            if (TryParseType(TAG_USER_NEXT_CHEST_BRONZE, data, ref storage.NextFreeBronzeChestTime))
                _updateTimers[(int)TimerType.ChestBronze] = true;
            if (TryParseType(TAG_USER_NEXT_CHEST_SILVER, data, ref storage.NextFreeSilverChestTime))
                _updateTimers[(int)TimerType.ChestSilver] = true;
            if (TryParseType(TAG_USER_NEXT_CHEST_EVENT, data, ref storage.NextFreeEventChestTime))
                _updateTimers[(int)TimerType.ChestEvent] = true;
            if (TryParseType(TAG_USER_NEXT_AUTO_BATTLE, data, ref storage.NextAutoBattleTime))
                _updateTimers[(int)TimerType.AutoBattle] = true;

            if (TryParseType(TAG_NEXT_FIGHTPOINTS_RENEW, data, ref storage.FightPointsNextRenewTime))
                _updateTimers[(int)TimerType.ArenaFightRenew] = true;

            #endregion

            TryParseType(TAG_IS_EVENT_ACTIVE, data, ref storage.IsEventActive);

            // League arrives as a list: position 0 is read into HeroLeague and position 1 into
            // HeroLeagueIndex.
            var leagueInfo = ConvertToList(TAG_HERO_LEAGUE, data);
            if (leagueInfo != null)
            {
                TryParseFromList(0, leagueInfo, ref storage.HeroLeague);
                TryParseFromList(1, leagueInfo, ref storage.HeroLeagueIndex);
            }

            TryParseType(TAG_HERO_LEAGUE_FIGHTS_LEFT, data, ref storage.PvpPossibleLeagueBattles);
            TryParseType(TAG_HERO_LEAGUE_RENEW_USED, data, ref storage.PvpLeagueRenewUsed);
            TryParseType(TAG_HERO_UNRANKED_FIGHT_WINS, data, ref storage.PvpUnrankedBattleWinsCount);
            TryParseType(TAG_LEAGUE_ADV_TAKEN, data, ref storage.LeagueAdvanceRewardsTaken);
            TryParseType(TAG_USER_BATTLEX10_USED, data, ref storage.BattleX10Used);

            // Same flag pattern as the chest timers: the daily bonus timer is marked only when its
            // time was present.
            if (TryParseType(TAG_USER_NEXT_DAILYBONUS, data, ref storage.NextDailyBonusRewardTime))
                _updateTimers[(int)TimerType.DailyBonus] = true;

            TryParseType(TAG_HERO_DAILYBONUS_TAKEN, data, ref storage.DailyBonusRewardsTaken);


            if (TryParseType(TAG_USER_DAILYQUEST_RESET, data, ref storage.DailyResetTime))
                _updateTimers[(int)TimerType.DailyFeaturesReset] = true;

            if (TryParseType(TAG_NEXT_ENERGY_RENEW, data, ref storage.NextEnergyTime))
                _updateTimers[(int)TimerType.HeroEnergy] = true;

            if (TryParseType(TAG_NEXT_EVENT_MAP_TICKET, data, ref storage.NextEventMapTicketTime))
                _updateTimers[(int)TimerType.EventMapTicketRecover] = true;

            TryParseType(TAG_NEXT_STAMINA_RENEW, data, ref storage.NextStaminaTime);

            TryParseType(TAG_USER_STAMINA_RENEW_USED, data, ref storage.StaminaRenewUsed);

            TryParseType(TAG_USER_VIP_STATUS, data, ref storage.VipStatus);
            TryParseType(TAG_USER_PURCHASED_PREMIUM, data, ref storage.PremiumPurchased);
            TryParseType(TAG_USER_NEXT_JOURNEYS, data, ref storage.NextJourneysTime);
            TryParseType(TAG_USER_JOURNEY_REWARD, data, ref storage.JourneyReward);

            TryParseType(TAG_USER_MAX_INVENTORY, data, ref storage.MaxInventorySize);
            TryParseType(TAG_USER_MAX_RUNES_INVENTORY, data, ref storage.MaxInventoryGlyphsSize);

            TryParseType(TAG_USER_PRICE_HERO_SAVE, data, ref storage.SaveFromDyingPricePremium);

            TryParseType(TAG_USER_SHIP_ID, data, ref storage.ShipId);
            // This is a count of remaining seconds rather than a timestamp, but it raises its
            // timer flag the same way.
            if (TryParseType(TAG_USER_SHIP_RENT_TIME_LEFT, data, ref storage.ShipRentSecondsLeft))
            {
                _updateTimers[(int)TimerType.ShipRent] = true;
            }

            TryParseType(TAG_USER_DAILY_TASKS_POINTS, data, ref storage.DailyTaskPoints);

            TryParseType(TAG_USER_ENERGY_RENEW_USED, data, ref storage.EnergyRenewUsed);

            TryParseType(TAG_USER_JOURNEY_RELOADS_DONE, data, ref storage.JourneyReloadsDone);

            TryParseType(TAG_USER_UNREAD_MESSAGES, data, ref storage.UnreadMessages);

            TryParseType(TAG_LAST_SURVIVAL_RESULT, data, ref storage.LastSurvivalResult);

            TryParseType(TAG_LAST_POWERTRIAL_RESULT, data, ref storage.LastPowerTrialResult);

            // This timer slot is addressed by the literal index 24 rather than by a TimerType
            // member.
            if (TryParseType(TAG_USER_MONTHLY_CARD_EXPIRE, data, ref storage.MonthlyCardExpireIn))
                _updateTimers[24] = true;

            TryParseType(TAG_USER_ITEM_SHOP_RELOADS_DONE, data, ref storage.ItemShopReloadsDone);

            TryParseType(TAG_USER_TUTORIAL_STEP, data, ref storage.TutorialStep);

            TryParseType(TAG_FREE_NORMAL_SPINS, data, ref storage.FreeNormalSpins);
            TryParseType(TAG_FREE_EVENT_SPINS, data, ref storage.FreeEventSpins);
            TryParseType(TAG_PREMIUM_NORMAL_SPINS, data, ref storage.PremiumNormalSpins);

            TryParseType(TAG_USER_SECRET_CODE, data, ref storage.SecretCode);
            TryParseType(TAG_USER_SECRET_CODES_BY_ME, data, ref storage.SecretCodesByMe);
            TryParseType(TAG_USER_SECRET_CODES_BY_OTHER, data, ref storage.SecretCodesByOthers);

            TryParseType(TAG_USER_ADS_VIEWED, data, ref storage.WatchAdsViewed);

            TryParseType(TAG_USER_ENERGY_ADS_VIEWED, data, ref storage.EnergyAdsViewed);

            TryParseType(TAG_USER_DAILYTASKS_TAKEN, data, ref storage.DailyTasksTaken);

            TryParseType(TAG_USER_LANGUAGE, data, ref storage.Language);

            TryParseType(TAG_USER_CHEST_DRAW_EVENT, data, ref storage.OpenedEventChestsLegendary);

            // The guild id key is written inline; NotifyFinished later checks the hero's GuildID
            // against 0.
            TryParseType("guild_id", data, ref storage.GuildID);

            #region Event Chest
            // Ten timestamps by position, index 0 to Chest1 through index 9 to Chest10, so the
            // server's list order fixes which chest each time belongs to.
            var chestEventTimes = ConvertToList(TAG_USER_NEXT_CHESTS_EVENT, data);

            if (chestEventTimes != null)
            {
                // A double, since these entries are timestamps; one local is reused for all ten
                // reads.
                double chest = 0;
                TryParseFromList(0, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest1] = chest;
                TryParseFromList(1, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest2] = chest;
                TryParseFromList(2, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest3] = chest;
                TryParseFromList(3, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest4] = chest;
                TryParseFromList(4, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest5] = chest;
                TryParseFromList(5, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest6] = chest;
                TryParseFromList(6, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest7] = chest;
                TryParseFromList(7, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest8] = chest;
                TryParseFromList(8, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest9] = chest;
                TryParseFromList(9, chestEventTimes, ref chest);
                storage.FreeEventChestTimestamps[SubeventType.Chest10] = chest;
            }

            // Same positional layout as the timestamps above, but with integer draw counters.
            var chestEventLegendaryDraws = ConvertToList(TAG_USER_CHESTS_DRAW_EVENT, data);

            if (chestEventLegendaryDraws != null)
            {
                int chest = 0;
                TryParseFromList(0, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest1] = chest;
                TryParseFromList(1, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest2] = chest;
                TryParseFromList(2, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest3] = chest;
                TryParseFromList(3, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest4] = chest;
                TryParseFromList(4, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest5] = chest;
                TryParseFromList(5, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest6] = chest;
                TryParseFromList(6, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest7] = chest;
                TryParseFromList(7, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest8] = chest;
                TryParseFromList(8, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest9] = chest;
                TryParseFromList(9, chestEventLegendaryDraws, ref chest);
                storage.NextLegendaryDrawInEventChests[SubeventType.Chest10] = chest;
            }

            // Five entries by position, index 0 for Spin1 through index 4 for Spin5.
            var chestEventFreeSpins = ConvertToList(TAG_FREE_EVENT_5_SPINS, data);
            if (chestEventFreeSpins != null)
            {
                int spins = 0;
                TryParseFromList(0, chestEventFreeSpins, ref spins);
                storage.FreeEventSpinsAmount[SubeventType.Spin1] = spins;
                TryParseFromList(1, chestEventFreeSpins, ref spins);
                storage.FreeEventSpinsAmount[SubeventType.Spin2] = spins;
                TryParseFromList(2, chestEventFreeSpins, ref spins);
                storage.FreeEventSpinsAmount[SubeventType.Spin3] = spins;
                TryParseFromList(3, chestEventFreeSpins, ref spins);
                storage.FreeEventSpinsAmount[SubeventType.Spin4] = spins;
                TryParseFromList(4, chestEventFreeSpins, ref spins);
                storage.FreeEventSpinsAmount[SubeventType.Spin5] = spins;
            }
            // Same five positions as the free spins, filling the multiplier per spin.
            var chestEventSpinMultipliers = ConvertToList(TAG_EVENT_SPINS_MULTIPLIERS, data);
            if (chestEventSpinMultipliers != null)
            {
                int spins = 0;
                TryParseFromList(0, chestEventSpinMultipliers, ref spins);
                storage.EventSpinMultipliers[SubeventType.Spin1] = spins;
                TryParseFromList(1, chestEventSpinMultipliers, ref spins);
                storage.EventSpinMultipliers[SubeventType.Spin2] = spins;
                TryParseFromList(2, chestEventSpinMultipliers, ref spins);
                storage.EventSpinMultipliers[SubeventType.Spin3] = spins;
                TryParseFromList(3, chestEventSpinMultipliers, ref spins);
                storage.EventSpinMultipliers[SubeventType.Spin4] = spins;
                TryParseFromList(4, chestEventSpinMultipliers, ref spins);
                storage.EventSpinMultipliers[SubeventType.Spin5] = spins;
            }

            TryParseType(TAG_USER_CHEST_DRAW_GOLD, data, ref storage.OpenedGoldChestsLegendary);
            #endregion

            TryParseType(TAG_USER_ENERGY_BUY_USED, data, ref storage.EnergyBuyUsed);

            TryParseType(TAG_LEAGUE_LOST_FIGHTS, data, ref storage.LeagueLostFights);

            TryParseType(TAG_CH_BOSS_ENERGY, data, ref storage.ChBossEnergy);

            TryParseType(TAG_JOURNEY_WATCHADS_USED, data, ref storage.JourneyWatchAdsUsed);

            TryParseType(TAG_SPIN_WATCHADS_USED, data, ref storage.SpinWatchAdsUsed);

            TryParseType(TAG_BANK_WATCHADS_USED, data, ref storage.BankWatchAdsUsed);

            TryParseType(TAG_INDEX_POINTS, data, ref storage.CurrentItemsIndexPoints);

            TryParseType(TAG_GUILD_TREASURE_BITS, data, ref storage.GuildTreasureBits);

            TryParseType(TAG_FAME_POINTS, data, ref storage.FamePoints);
            TryParseType(TAG_FAME_LEVEL, data, ref storage.FameLevel);

            TryParseType(TAG_PREV_ACTIVE, data, ref storage.PrevActiveTimeStamp);
            TryParseType(TAG_EXISTS_DAYS, data, ref storage.ExistsDays);

            #region Attributes parce data

            // Combat numbers sit in the nested attributes dictionary; if it is missing, none of
            // the stats, prices, damage or critical values change.
            Dictionary<string, object> attributes = ConvertToDict(TAG_USER_ATTRIBUTES, data);
            if (attributes != null)
            {
                TryParseType(TAG_USER_ATTRIBUTES_HEALTH, attributes, ref storage.MaxHp);
                TryParseType(TAG_USER_ATTRIBUTES_ARMOR, attributes, ref storage.Armor);
                TryParseType(TAG_USER_ATTRIBUTES_REDUCTION, attributes, ref storage.ReductionPct);

                TryParseType(TAG_USER_ATTRIBUTES_DEFENCE, attributes, ref storage.Defence);
                TryParseType(TAG_USER_ATTRIBUTES_DEFENCE_CHANCE, attributes, ref storage.DefenceChance);

                TryParseType(TAG_USER_ATTRUBUTES_DODGE, attributes, ref storage.Dodge);
                TryParseType(TAG_USER_ATTRUBUTES_SKILL_POWER, attributes, ref storage.SkillPower);

                TryParseType(TAG_USER_ATTRIBUTES_ATTACK, attributes, ref storage.AttackStat);
                TryParseType(TAG_USER_ATTRIBUTES_DEFENSE, attributes, ref storage.DefenceStat);
                TryParseType(TAG_USER_ATTRIBUTES_HP, attributes, ref storage.HealthStat);
                TryParseType(TAG_USER_ATTRIBUTES_MAGIC, attributes, ref storage.MagicStat);
                TryParseType(TAG_USER_ATTRIBUTES_HERO_POWER, attributes, ref storage.HeroPower);
                // Six primary stats are read in a fixed order. Any stat without a sub-dictionary
                // or price list is simply absent from this list and is skipped by the loop below.
                List<UserAttribute> parcedAttributes = new List<UserAttribute>();
                ReadAttribytes(attributes, HeroCharacteristics.Stat.Strength, parcedAttributes);
                ReadAttribytes(attributes, HeroCharacteristics.Stat.Intellect, parcedAttributes);
                ReadAttribytes(attributes, HeroCharacteristics.Stat.Dexterity, parcedAttributes);
                ReadAttribytes(attributes, HeroCharacteristics.Stat.Vitality, parcedAttributes);
                ReadAttribytes(attributes, HeroCharacteristics.Stat.Concentration, parcedAttributes);
                ReadAttribytes(attributes, HeroCharacteristics.Stat.Luck, parcedAttributes);
                // The Stat enum value doubles as the index into the four stat arrays and as the
                // key into StatPrices.
                foreach (var att in parcedAttributes.Each()) {
                    storage.BaseStats[(int)att.StatType] = att.BaseStat;
                    storage.TrainedStats[(int)att.StatType] = att.TrainedStat;
                    storage.ItemsStats[(int)att.StatType] = att.ItemStat;
                    storage.ConsumableStats[(int)att.StatType] = att.ConsumableStat;
                    // The inner price dictionary is created once per stat and then reused, so
                    // price entries for levels that this payload does not cover remain in it.
                    if (!storage.StatPrices.ContainsKey((int) att.StatType))
                        storage.StatPrices[(int) att.StatType] = new Dictionary<int, int>();
                    // Prices are keyed by the level they buy: with BaseStat 10 and prices [5, 7,
                    // 9], keys 11, 12 and 13 receive 5, 7 and 9.
                    for (int j = 0, countJ = att.Price.Count; j < countJ; j++)
                        storage.StatPrices[(int) att.StatType][j + att.BaseStat + 1] = att.Price[j];
                }

                // Minimum and maximum damage live one level deeper, in a "damage" dictionary
                // inside attributes, and are read only when it exists.
                Dictionary<string, object> damage = ConvertToDict(TAG_USER_ATTRIBUTES_DAMAGE, attributes);
                if (damage != null)
                {
                    TryParseType(TAG_USER_ATTRIBUTES_DAMAGE_MIN, damage, ref storage.MinDamage);
                    TryParseType(TAG_USER_ATTRIBUTES_DAMAGE_MAX, damage, ref storage.MaxDamage);
                }

                TryParseType(TAG_USER_ATTRIBUTES_CRITICAL_CHANCE, attributes, ref storage.CriticalHitChance);
                TryParseType(TAG_USER_ATTRIBUTES_CRITICAL_DAMAGE, attributes, ref storage.CriticalHitMultiplier);
            }
            #endregion

            // Appearance sits under the face key. Each body part is written only when its own key
            // parsed, so parts absent from the payload keep their stored values. The shared local
            // is read only inside the branch of a successful parse, so a value from an earlier key
            // never lands in another part.
            Dictionary<string, object> look = ConvertToDict(TAG_USER_FACE, data);
            if (look != null)
            {
                int localParsedValue = 0;
                if (TryParseType(TAG_USER_BODY_HAIR, look, ref localParsedValue))
                    storage.BodyElements[(int)HeroBody.Element.Hair] = localParsedValue;
                if (TryParseType(TAG_USER_BODY_EYES, look, ref localParsedValue))
                    storage.BodyElements[(int)HeroBody.Element.Eyes] = localParsedValue;
                if (TryParseType(TAG_USER_BODY_EYEBROWS, look, ref localParsedValue))
                    storage.BodyElements[(int)HeroBody.Element.Eyebrows] = localParsedValue;
                if (TryParseType(TAG_USER_BODY_MOUTH, look, ref localParsedValue))
                    storage.BodyElements[(int)HeroBody.Element.Mouth] = localParsedValue;
                if (TryParseType(TAG_USER_BODY_NOSE, look, ref localParsedValue))
                    storage.BodyElements[(int)HeroBody.Element.Nose] = localParsedValue;
                if (TryParseType(TAG_USER_BODY_FACESPECIAL, look, ref localParsedValue))
                    storage.BodyElements[(int)HeroBody.Element.FaceSpecial] = localParsedValue;
                if (TryParseType(TAG_USER_BODY_FACIAL_HAIR, look, ref localParsedValue))
                    storage.BodyElements[(int)HeroBody.Element.FacialHair] = localParsedValue;
                // Skin and hair colors go to their own fields rather than into BodyElements.
                if (TryParseType(TAG_USER_BODY_COLOR, look, ref localParsedValue))
                    storage.BodyColor = localParsedValue;
                if (TryParseType(TAG_USER_BODY_HAIR_COLOR, look, ref localParsedValue))
                    storage.HairColor = localParsedValue;
            }

            // Collection 1 maps to index 0 and collection 2 to index 1; ConvertToDict's result is
            // passed straight through and the null check happens inside.
            ParseCollection(storage, ConvertToDict(TAG_COLLECTION_1, data), 0);
            ParseCollection(storage, ConvertToDict(TAG_COLLECTION_2, data), 1);
        }

        /// <summary>
        /// Updates one entry of storage.Collections from its dictionary; a null dictionary returns
        /// at once, leaving the list and its entries untouched.
        /// </summary>
        void ParseCollection(HeroData storage, Dictionary<string, object> collectionData, int collectionIndex)
        {
            if (collectionData == null)
                return;

            // Grows the list until the index exists: with an empty list and index 1, two new
            // CollectionData entries are added, so index 0 exists even when only collection2 was
            // sent.
            while (collectionIndex >= storage.Collections.Count)
                storage.Collections.Add(new HeroData.CollectionData());

            HeroData.CollectionData collection = storage.Collections[collectionIndex];
            TryParseType(TAG_COLLECTION_UPGRADED_SLOTS, collectionData, ref collection.UnlockedSlots);

            // Cleared before refilling so the slot values mirror this payload; when slots_upg is
            // absent, the list ends up empty rather than keeping old values.
            collection.SlotsUpgrade.Clear();
            List<object> upg = ConvertToList(TAG_COLLECTION_SLOTS_VALUES, collectionData);
            if (upg != null)
            {
                for (int i = 0; i<upg.Count;++i)
                {
                    // Each upgrade value is converted to float one element at a time.
                    collection.SlotsUpgrade.Add(Converter.ConvertToObject<float>(upg[i]));
                }
                    
            }
        }

        #endregion

        /// <summary>
        /// Runs the side effects of a finished hero parse, only in main-hero mode. It reads the
        /// hero back through GetTargetObject and uses the _updateTimers flags set by the preceding
        /// ParseData, so it relies on ParseData having run first.
        /// </summary>
        public override void NotifyFinished()
        {
            if (!_useMainHero)
                return;
            Hero hero = GetTargetObject();
            // The last hero's id and display name are saved to settings from the hero's own
            // fields.
            GameplaySettings.LastHeroID.Set(hero.ID);
            GameplaySettings.LastHeroName.Set(hero.Stats.Name);
            // The stored last guild id is reset to 0 when the hero has no guild; a nonzero guild
            // id is not written here.
            if (hero.Stats.GuildID == 0)
                GameplaySettings.LastGuildID.Set(0);
            // Chat may not be registered with Di; the guild message check is skipped when it
            // resolves to null.
            Chat chat = Di.Resolve<Chat>();
            if (chat != null)
                chat.CheckGuildMessages();
            // Only timers whose flags were set during this parse are marked in the array handed to
            // the activity.
            hero.Activity.SetupTimers(_updateTimers);

            GameMaster.World.DailyBonus.UpdateRewardsTaken();

            GameMaster.Analytics.UserInfoAquired(hero);
            // Raised last, after the timers, the daily bonus state and analytics have been updated
            // from the new data.
            GameMaster.Events.Rise(GameEventType.HeroStatsChanged);
        }
    }
}
