/*
 * Fills a ConfigData object from the server's configuration dictionary, acting as the
 * Parser<GameConfig, ConfigData> subclass for game config. ParseData looks up each top-level
 * section by its key and skips any section whose dictionary or list is absent. The covered
 * sections are VIP requirements, gold and premium prices, constants, icons, assets, glyph
 * crafting, smelting, item boost, journey rewards, watch ads, PvP and collections, and the larger
 * ones go to helper methods. Scalar values are written straight into storage fields through ref
 * arguments, and most list and map fields are cleared before being refilled, so parsing again
 * replaces earlier values instead of appending to them. GetTargetObject hands back the live config
 * held by GameMaster.World, and NotifyFinished raises ConfigChanged so other code can react to the
 * new values.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland {
	/// <summary>
	/// This class is used to parse ConfigData to GameConfig class
	/// </summary>
	public class ConfigParser : Parser<GameConfig, ConfigData> {
		
		#region Tags
		/// <summary>
		/// Keys in this group are read from inside the "premium_prices" section dictionary, not
		/// from the top level of the response.
		/// </summary>
		const string TAG_PRICES = "premium_prices";
		const string TAG_PRICES_EXTEND_INVENTORY = "bag_extend";
		const string TAG_PRICES_JOURNEY_RELOAD = "journey_reloads";
		/// <summary>
		/// Holds a positional list of five values rather than a single number; ParseData copies its
		/// entries into JourneyFinishFactorA through JourneyFinishFactorE.
		/// </summary>
		const string TAG_PRICES_JOURNEY_FINISH_NOW = "journey_finish_now2";
		const string TAG_PRICES_BATTLE_CAP_RESET = "stage_battles_daily_limits";
		const string TAG_PRICES_SHOP_RELOADS = "shop_reloads";
		const string TAG_PRICES_ENERGY_BUY = "energy_buy";
		const string TAG_PRICES_BANK_MONTHLY_CARD = "monthly_card";
		const string TAG_PRICES_WINSTREAK_ENEMIES_SHUFFLE = "winstreak_rnd_enemies";
		const string TAG_PRICES_REFORGE = "reforge";
		/// <summary>
		/// TAG_GOLD_PRICES_REFORGE shares its key string with TAG_PRICES_REFORGE, but the two are
		/// looked up in different section dictionaries ("gold_prices" and "premium_prices"), so
		/// they fill ReforgeBasic and ReforgePremium without clashing.
		/// </summary>
		const string TAG_GOLD_PRICES = "gold_prices";
		const string TAG_GOLD_PRICES_REFORGE = "reforge";

		/// <summary>
		/// Keys from here down to the boss challenge entries are mostly read from the "constants"
		/// section. The watch ads energy keys are the exception: ParseData reads them from the
		/// "watch_ads" section instead.
		/// </summary>
		const string TAG_CONSTANTS = "constants";
		const string TAG_CONSTANTS_EXTEND_INVENTORY_SLOTS = "extend_inventory_slots";
		const string TAG_CONSTANTS_START_INVENTORY_SIZE = "start_inventory_size";
		const string TAG_CONSTANTS_INVENTORY_SIZE_MAX = "max_inv_size";
		const string TAG_CONSTANTS_ENERGY_MAX = "energy_max";
		const string TAG_CONSTANTS_EVENT_TICKETS_MAX = "battle_event_tickets_max";
		const string TAG_CONSTANTS_EVENT_TICKETS_RECOVER_TIME = "battle_event_tickets_renew_rate_minutes";
		const string TAG_CONSTANTS_ENERGY_RENEW_RATE_MINUTES = "energy_renew_rate_minutes";
		const string TAG_CONSTANTS_MAX_ENERGY_RENEW = "energy_stew_max_uses_per_day";
		const string TAG_CONSTANTS_STAMINA_MAX = "stamina_max";
		const string TAG_CONSTANTS_STAMINA_RENEW_RATE_MINUTES = "stamina_renew_rate_minutes";
		const string TAG_CONSTANTS_TPL_CRAFTING_EXTRACT_CURRENCY = "tpl_crafting_extract_currency";
		const string TAG_CONSTANTS_EXTRACT_CRAFT_PAY_AMOUNT = "extract_craft_pay_amount";
		const string TAG_CONSTANTS_ITEM_UPGRADE_CURRENCY = "tpl_item_exp_currency";
		const string TAG_CONSTANTS_ITEM_JOURNEY_CURRENCY = "tpl_item_journey_currency";
		const string TAG_CONSTANTS_ITEM_HONOR_CURRENCY = "tpl_item_honor_currency";
		const string TAG_CONSTANTS_ITEM_DAILYTASK_CURRENCY = "tpl_item_dailytask_currency";
		const string TAG_CONSTANTS_ITEM_REFORGE_CURRENCY = "tpl_item_reforge_currency";
		const string TAG_CONSTANTS_TPL_RENEW_CURRENCY_LESSER = "tpl_renew_token_lesser";
		const string TAG_CONSTANTS_TPL_RENEW_CURRENCY_SUPERIOR = "tpl_renew_token_superior";
		const string TAG_CONSTANTS_SELL_RATIO = "sell_ratio";
		const string TAG_CONSTANTS_MAX_HERO_LEVEL = "max_level_cap";
		const string TAG_CONSTANTS_REFORGE_POINTS_COST = "reforge_points_cost";
		const string TAG_CONSTANTS_ENERGY_BUY_AMOUNT = "energy_buy_amount";
		const string TAG_ENERGY_WATCH_ADS_AMOUNT = "energy_watchads_amount";
		const string TAG_ENERGY_WATCH_ADS_DAILY_LIMIT = "energy_watchads_ntimes";
		const string TAG_CONSTANTS_REFORGE_UPGRADE_MOD = "reforge_lvl_coeff";
		const string TAG_CONSTANTS_REFORGE_BOOST_MOD = "reforge_boost_coeff";
		const string TAG_CONSTANTS_PVP_FIGHT_POINTS_MAX = "fight_points_max";
		const string TAG_CONSTANTS_PVP_FIGHT_POINTS_RENEW_RATE_MINUTES = "fight_points_renew_rate_minutes";
		const string TAG_CONSTANT_CHEST_DRAW_LEG = "chest_leg";
		const string TAG_CONSTANTS_NAME_CHANGE_REQ_LEVEL = "name_change_req_lvl";
		const string TAG_CONSTANTS_BATTLE_EXP_EVENT_REQ_LEVEL = "event_battle_exp_from_lvl";
		const string TAG_CONSTANTS_TPL_EVENT_MAP_TICKET = "tpl_item_event_map_ticket";
		const string TAG_CONSTANTS_TPL_EVENT_MAP_AUTO_TICKET = "tpl_item_event_map_ticket_autobattle";
		const string TAG_CONSTANTS_TPL_EVENT_BOSS_TICKET = "tpl_item_event_boss_ticket";
		const string TAG_CONSTANTS_TPL_EVENT_TROPHY = "tpl_item_event_trophy";
		const string TAG_CONSTANTS_TPL_EVENT_MEDAL = "tpl_item_event_medal";
		const string TAG_CONSTANTS_TPL_EVENT_CURR1 = "tpl_item_event_currency1";
		const string TAG_CONSTANTS_TPL_EVENT_CURR2 = "tpl_item_event_currency2";
		const string TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS = "tpl_item_event_boss_tickets";
		/// <summary>
		/// These three are keys inside the nested "tpl_item_event_boss_tickets" dictionary, not
		/// inside "constants" itself.
		/// </summary>
		const string TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS_WARRIOR = "warrior";
		const string TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS_GUILD = "guild";
		const string TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS_MAGE = "mage";
		const string TAG_CONSTANTS_BOSS_CHALLENGE_TURNS_LIMIT = "boss_challenge_turns_limit";
		const string TAG_CONSTANTS_BOSS_CHALLENGE_ENERGY_MAX = "boss_challenge_energy_max";
		const string TAG_CONSTANTS_BOSS_CHALLENGE_ENERGY_RENEW_RATE_MINUTES = "boss_challenge_energy_renew_rate_minutes";
		
		/// <summary>
		/// TAG_GLYPH_NEXT_LEVEL_POINTS and TAG_GLYPH_POINTS are keys inside the "crafting_glyphs"
		/// section. TAG_CONSTANTS_GLYPH_ENHANCE_PER_LEVEL is read from the "constants" section.
		/// </summary>
		const string TAG_GLYPH_CRAFTING = "crafting_glyphs";
		const string TAG_GLYPH_NEXT_LEVEL_POINTS = "next_level_points";
		const string TAG_GLYPH_POINTS = "glyph_points";
		const string TAG_CONSTANTS_GLYPH_ENHANCE_PER_LEVEL = "glyphs_enhance_perlevel";

		const string TAG_CRAFTING_SMELT = "crafting_smelt";

		/// <summary>
		/// Section holding the per-level boost percent and a nested "limits" dictionary that is
		/// keyed by item quality names.
		/// </summary>
		const string TAG_CREAFTING_BOOST = "crafting_item_boost";
		const string TAG_CRAFTING_BOOST_LIMITS = "limits";
		const string TAG_CRAFTING_BOOST_PERCENT_PER_LEVEL = "percent_per_lvl";

		/// <summary>
		/// Top-level key whose value is a list of rewards, not a dictionary, so ParseData reads it
		/// with ConvertToList.
		/// </summary>
		const string TAG_JOURNEY_COMPLETE_REWARD = "journey_complete_reward_items";
		
		/// <summary>
		/// Keys read from the "watch_ads" section dictionary; ParseData also reads the energy ad
		/// amount and limit keys and one inline key from this same section.
		/// </summary>
		const string TAG_WATCH_ADS = "watch_ads";
		const string TAG_WATCH_ADS_DAILY_LIMIT = "daily_limit";
		const string TAG_WATCH_ADS_PREMIUM_PER_VIEW = "premium_per_ad";
		const string TAG_WATCH_ADS_CH_BOSS_ENERGY_AMOUNT = "ch_boss_energy_amount";
		const string TAG_WATCH_ADS_CH_BOSS_ENERGY_LIMIT = "ch_boss_daily_limit";
		const string TAG_WATCH_ADS_JOURNEY_TIME_LIMIT = "journey_time_limit";
		const string TAG_WATCH_ADS_JOURNEY_SHORTEN_MIN = "journey_shorten_min";
		const string TAG_WATCH_ADS_BANK_BONUS_LIMIT = "bank_bonus_limit";
		const string TAG_WATCH_ADS_BANK_GOLD_BONUS_PER = "bank_gold_bonus_per";
		const string TAG_WATCH_ADS_SPIN_LIMIT = "watchads_spin_limit";
		
		/// <summary>
		/// Keys read from the "pvp" section. "leagues_drops" is a list, and the others are single
		/// values.
		/// </summary>
		const string TAG_PVP = "pvp";
		const string TAG_PVP_LEAGUE_LEVELS = "leagues_levels";
		const string TAG_PVP_LEAGUE_DROPS = "leagues_drops";
		const string TAG_PVP_UNRANKED_PROMOTION_PREMIUM_REWARD = "unranked_prom_reward_premium";
		const string TAG_PVP_UNRANKED_PROMOTION_PVP_CURRENCY_REWARD = "unranked_prom_reward_pvp_currency";
		const string TAG_PVP_ARENA_LOCATION_GRAPHICS_ID = "asset_arena_location";

		const string TAG_ASSETS = "assets";
		const string TAG_ASSET_CH_BOSS_LOCATION = "asset_ch_boss_location";
		const string TAG_ASSET_UNIVERSAL_CHEST = "universal_chest";

		const string TAG_VIP_ALTERNATE_REQUIREMENT = "vip_alternative_req";
		const string TAG_VIP_REQUIREMENT_SKIP_FORWARD = "enable_autocalc_skip_level";
		const string TAG_VIP_REQUIREMENT_BATTLEX10_LEVEL = "enable_battle_x10_level";

		/// <summary>
		/// Keys read from the "collections" section. Each is a list in which index 0 belongs to the
		/// first collection and index 1 to the second.
		/// </summary>
		const string TAG_COLLECTIONS = "collections";
		const string TAG_COLLECTIONS_SLOTS_1 = "slots1";
		const string TAG_COLLECTIONS_SLOTS_2 = "slots2";
		const string TAG_COLLECTIONS_UNLOCK_COST = "unlock_cost";
		const string TAG_COLLECTIONS_UPGRADE_COST = "upgrade_cost";
		const string TAG_COLLECTIONS_UNLOCK_CURRENCY = "unlock_currency";
		const string TAG_COLLECTIONS_NEXT_SLOT_UNLOCK_DLVL = "unlock_dlvls";
		
		/// <summary>
		/// Keys read from the "icons" section. TAG_CONSTANTS_TPL_ITEM_GUILD_CURRENCY sits in this
		/// group but is read from "constants", though it is still stored in storage.Icons.
		/// </summary>
		const string TAG_ICONS = "icons";
		const string TAG_ICONS_GOLD = "tpl_gold";
		const string TAG_ICONS_ENERGY = "tpl_energy";
		const string TAG_ICONS_PREMIUM = "tpl_premium";
		const string TAG_ICONS_VIP_POINTS = "tpl_vip_points";
		const string TAG_ICONS_TOPUP_POINTS = "tpl_topup_points";
		const string TAG_ICONS_ENERGY_STEW = "tpl_energy_stew";
		const string TAG_ICONS_EXPERIENCE = "tpl_heroexp";
		const string TAG_ICONS_GUILD_EXP = "tpl_guildexp";
		const string TAG_ICONS_GUILD_FAME = "tpl_guildfame";
		const string TAG_CONSTANTS_TPL_ITEM_GUILD_CURRENCY = "tpl_item_guild_currency";
		
		const string TAG_ICONS_CRAFT_TOKEN_UNCOMMON = "tpl_craft_token_uncommon";
		const string TAG_ICONS_CRAFT_TOKEN_RARE = "tpl_craft_token_rare";
		const string TAG_ICONS_CRAFT_TOKEN_EPIC = "tpl_craft_token_epic";
		const string TAG_ICONS_CRAFT_TOKEN_LEGENDARY = "tpl_craft_token_legendary";
		
		#endregion Tags

		/// <summary>
		/// Reused for every parse to turn the journey completion reward list into reward objects.
		/// </summary>
		readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

		/// <summary>
		/// This is method convert raw data from server response to data of our model
		/// </summary>
		/// <param name="data">data recived from server response</param>
		/// <param name="storage">Object for store data from response</param>
		protected override void ParseData(Dictionary<string, object> data, ConfigData storage) {
			#region VIP REQUIREMENTS

			// Each section below is independent: when its dictionary is missing, this method
			// leaves that part of storage as it was.
			var dict = ConvertToDict(TAG_VIP_ALTERNATE_REQUIREMENT, data);
			if (dict != null)
			{
				TryParseType(TAG_VIP_REQUIREMENT_SKIP_FORWARD, dict, ref storage.VipRequirement.SkipForwardLevel);
				TryParseType(TAG_VIP_REQUIREMENT_BATTLEX10_LEVEL, dict, ref storage.VipRequirement.BattleX10Level);
			}

			#endregion VIP REQUIREMENTS
			
			#region PRICES

			#region Gold Reforge Price

			dict = ConvertToDict(TAG_GOLD_PRICES, data);
			if (dict != null) {
				TryParseType(TAG_GOLD_PRICES_REFORGE, dict, ref storage.Price.ReforgeBasic);
			}

			#endregion //Gold Reforge Price

			// The premium prices section mixes lists (inventory extension, journey reloads, battle
			// caps, shop reloads, energy buys, finish-now factors) with single values (monthly
			// card, winstreak shuffle, reforge).
			dict = ConvertToDict(TAG_PRICES,data);
			if (dict != null) {

				// The lists are emptied before refilling so a second parse does not append to old
				// prices. This happens only when "premium_prices" is present, and a sub-list
				// missing from it leaves its list empty rather than holding stale data.
				storage.Price.BagExtendModyfiers.Clear();
				storage.Price.JourneyReloadsPremium.Clear();
				storage.Price.StageBattlesDailyLimitsPremium.Clear();
				storage.Price.ShopReloadsModyfiers.Clear();
				storage.Price.BuyEnergyByPremiumPrices.Clear();

				var tempList = ConvertToList(TAG_PRICES_EXTEND_INVENTORY, dict);
				if (tempList != null) {
					// Inventory extension and shop reload entries are converted to float, while
					// journey reloads, battle caps and energy buys are converted to int.
					storage.Price.BagExtendModyfiers.AddRange(tempList.ConvertToList<float>());
				}

				//load journey premium reload prices
				tempList = ConvertToList(TAG_PRICES_JOURNEY_RELOAD, dict);
				if (tempList != null) {
					storage.Price.JourneyReloadsPremium.AddRange(tempList.ConvertToList<int>());
				}

				//load battle cap premium prices, stupidly named as "stage battles daily limits" :/
				tempList = ConvertToList(TAG_PRICES_BATTLE_CAP_RESET, dict);
				if (tempList != null) {
					storage.Price.StageBattlesDailyLimitsPremium.AddRange(tempList.ConvertToList<int>());
				}

				//load shop reload prices
				tempList = ConvertToList(TAG_PRICES_SHOP_RELOADS, dict);
				if (tempList != null) {
					storage.Price.ShopReloadsModyfiers.AddRange(tempList.ConvertToList<float>());
				}
				
				//load energy buy prices
				tempList = ConvertToList(TAG_PRICES_ENERGY_BUY, dict);
				if (tempList != null) {
					storage.Price.BuyEnergyByPremiumPrices.AddRange(tempList.ConvertToList<int>());
				}

				tempList = ConvertToList(TAG_PRICES_JOURNEY_FINISH_NOW, dict);
				if (tempList != null)
				{
					// Positions are fixed: element 0 goes to factor A and element 4 to factor E,
					// so for a list such as [2, 5, 10, 20, 40], JourneyFinishFactorC receives the
					// value at index 2.
					TryParseFromList(0, tempList, ref storage.Price.JourneyFinishFactorA);
					TryParseFromList(1, tempList, ref storage.Price.JourneyFinishFactorB);
					TryParseFromList(2, tempList, ref storage.Price.JourneyFinishFactorC);
					TryParseFromList(3, tempList, ref storage.Price.JourneyFinishFactorD);
					TryParseFromList(4, tempList, ref storage.Price.JourneyFinishFactorE);
				}

				TryParseType(TAG_PRICES_BANK_MONTHLY_CARD, dict, ref storage.Price.BankMonthlyCard);
				TryParseType(TAG_PRICES_WINSTREAK_ENEMIES_SHUFFLE, dict, ref storage.Price.WinstreakShuffle);

				TryParseType(TAG_PRICES_REFORGE, dict, ref storage.Price.ReforgePremium);
			}
			#endregion //PRICES

			#region CONSTANTS
			// Most constants are scalar numbers or item template ids written directly into
			// storage.Constant by key.
			dict = ConvertToDict(TAG_CONSTANTS, data);
			if (dict != null) {
				TryParseType(TAG_CONSTANTS_EXTEND_INVENTORY_SLOTS, dict, ref storage.Constant.ExtendInventorySlots);
				TryParseType(TAG_CONSTANTS_MAX_ENERGY_RENEW, dict, ref storage.Constant.MaxEnergyRenewPerDay);
				TryParseType(TAG_CONSTANTS_ENERGY_RENEW_RATE_MINUTES, dict, ref storage.Constant.EnergyRenewRateMinutes);
				TryParseType(TAG_CONSTANTS_STAMINA_RENEW_RATE_MINUTES, dict, ref storage.Constant.StaminaRenewRateMinutes);
				TryParseType(TAG_CONSTANTS_ENERGY_MAX, dict, ref storage.Constant.EnergyMax);
				TryParseType(TAG_CONSTANTS_EVENT_TICKETS_MAX, dict, ref storage.Constant.EventMapTicketsMax);
				TryParseType(TAG_CONSTANTS_EVENT_TICKETS_RECOVER_TIME, dict, ref storage.Constant.EventMapTicketsRecoverTime);
				TryParseType(TAG_CONSTANTS_STAMINA_MAX, dict, ref storage.Constant.StaminaMax);

				TryParseType(TAG_CONSTANTS_GLYPH_ENHANCE_PER_LEVEL, dict, ref storage.Constant.GlyphEnhancePerLevel);

				TryParseType(TAG_CONSTANTS_TPL_CRAFTING_EXTRACT_CURRENCY, dict, ref storage.Constant.ExtractCurrencyTplId);
				TryParseType(TAG_CONSTANTS_EXTRACT_CRAFT_PAY_AMOUNT, dict, ref storage.Constant.ExtractPayCost);
				TryParseType(TAG_CONSTANTS_ITEM_UPGRADE_CURRENCY, dict, ref storage.Constant.ItemUpgradeCurrencyTplId);
				TryParseType(TAG_CONSTANTS_ITEM_JOURNEY_CURRENCY, dict, ref storage.Constant.ItemJourneyCurrencyTplId);
				TryParseType(TAG_CONSTANTS_ITEM_HONOR_CURRENCY, dict, ref storage.Constant.ItemHonorCurrencyTplId);

				TryParseType(TAG_CONSTANTS_ITEM_DAILYTASK_CURRENCY, dict, ref storage.Constant.ItemDailyTaskCurrencyTplId);
				TryParseType(TAG_CONSTANTS_TPL_RENEW_CURRENCY_LESSER, dict, ref storage.Constant.RenewLesserCurrencyTplId);
				TryParseType(TAG_CONSTANTS_TPL_RENEW_CURRENCY_SUPERIOR, dict, ref storage.Constant.RenewSuperiorCurrencyTplId);
				TryParseType(TAG_CONSTANTS_SELL_RATIO, dict, ref storage.Constant.SellRatio);
				TryParseType(TAG_CONSTANTS_MAX_HERO_LEVEL, dict, ref storage.Constant.MaxHeroLevel);
				TryParseType(TAG_CONSTANT_CHEST_DRAW_LEG, dict, ref storage.Constant.ChestLegendaryDrawFrequency);

				TryParseType(TAG_CONSTANTS_ITEM_REFORGE_CURRENCY, dict, ref storage.Constant.ItemReforgeCurrencyTplId);
				TryParseType(TAG_CONSTANTS_REFORGE_POINTS_COST, dict, ref storage.Constant.ReforgePointCost);
				TryParseType(TAG_CONSTANTS_REFORGE_UPGRADE_MOD, dict, ref storage.Constant.ReforgePointsUpgradeLevelModyfier);
				TryParseType(TAG_CONSTANTS_REFORGE_BOOST_MOD, dict, ref storage.Constant.ReforgePointsBoostLevelModyfier);
				
				TryParseType(TAG_CONSTANTS_START_INVENTORY_SIZE, dict, ref storage.Constant.StartInventorySize);
				TryParseType(TAG_CONSTANTS_ENERGY_BUY_AMOUNT, dict, ref storage.Constant.EnergyBuyAmount);
				TryParseType(TAG_CONSTANTS_NAME_CHANGE_REQ_LEVEL, dict, ref storage.Constant.NameChangeRequiredLevel);
				TryParseType(TAG_CONSTANTS_BATTLE_EXP_EVENT_REQ_LEVEL, dict, ref storage.Constant.EventBattleExperienceRequiredLevel);

				TryParseType(TAG_CONSTANTS_PVP_FIGHT_POINTS_MAX, dict, ref storage.Constant.MaximumPossiblePvpFightPoints);
				TryParseType(TAG_CONSTANTS_PVP_FIGHT_POINTS_RENEW_RATE_MINUTES, dict, ref storage.Constant.FightPointsRenewRateMinutes);

				TryParseType(TAG_CONSTANTS_INVENTORY_SIZE_MAX, dict, ref storage.Constant.InventorySizeMax);
				// This key is written as a literal here instead of through a tag constant.
				TryParseType("overlimit_inv_size", dict, ref storage.Constant.OverLimitInventorySize);
				
				TryParseType(TAG_CONSTANTS_TPL_EVENT_MAP_TICKET, dict, ref storage.Constant.BattleEventMapTickets);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_MAP_AUTO_TICKET, dict, ref storage.Constant.BattleEventMapAutoBattleTickets);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_BOSS_TICKET, dict, ref storage.Constant.BattleEventBossTicket);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_TROPHY, dict, ref storage.Constant.BattleEventTrophies);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_MEDAL, dict, ref storage.Constant.BattleEventMedal);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_CURR1, dict, ref storage.Constant.BattleEventCurrency1);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_CURR2, dict, ref storage.Constant.BattleEventCurrency2);
				
				// The guild currency template id comes from the constants section but is stored
				// alongside the icon template ids in storage.Icons.
				TryParseType(TAG_CONSTANTS_TPL_ITEM_GUILD_CURRENCY, dict, ref storage.Icons.GuildCurrencyTplID);
				
				// Boss ticket template ids sit one level deeper, in a dictionary keyed "mage",
				// "warrior" and "guild".
				var bossDict = ConvertToDict(TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS, dict);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS_MAGE, bossDict, ref storage.Constant.BattleEventBossTicketMageTplID);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS_WARRIOR, bossDict, ref storage.Constant.BattleEventBossTicketWarriorTplID);
				TryParseType(TAG_CONSTANTS_TPL_EVENT_BOSS_TICKETS_GUILD, bossDict, ref storage.Constant.BattleEventGuildBossTicketTplID);
			}

			#endregion CONSTANTS

			#region ICONS
			// Template ids used for currency and resource icons, including the four craft token
			// rarities.
			dict = ConvertToDict(TAG_ICONS, data);
			if (dict != null) {
				TryParseType(TAG_ICONS_GOLD, dict, ref storage.Icons.GoldTplID);
				TryParseType(TAG_ICONS_ENERGY, dict, ref storage.Icons.EnergyTplID);
				TryParseType(TAG_ICONS_PREMIUM, dict, ref storage.Icons.PremiumTplId);
				TryParseType(TAG_ICONS_VIP_POINTS, dict, ref storage.Icons.VipPointsTplId);
				TryParseType(TAG_ICONS_TOPUP_POINTS, dict, ref storage.Icons.TopupPointsTplId);
				TryParseType(TAG_ICONS_ENERGY_STEW, dict, ref storage.Icons.EnergyStewTplID);
				TryParseType(TAG_ICONS_EXPERIENCE, dict, ref storage.Icons.ExperienceTplID);
				TryParseType(TAG_ICONS_GUILD_EXP, dict, ref storage.Icons.GuildExpTplID);
				TryParseType(TAG_ICONS_GUILD_FAME, dict, ref storage.Icons.GuildFameTplID);
				
				TryParseType(TAG_ICONS_CRAFT_TOKEN_UNCOMMON, dict, ref storage.Icons.CraftTokenUncommonTplID);
				TryParseType(TAG_ICONS_CRAFT_TOKEN_RARE, dict, ref storage.Icons.CraftTokenRareTplID);
				TryParseType(TAG_ICONS_CRAFT_TOKEN_EPIC, dict, ref storage.Icons.CraftTokenEpicTplID);
				TryParseType(TAG_ICONS_CRAFT_TOKEN_LEGENDARY, dict, ref storage.Icons.CraftTokenLegendaryTplID);
			}
			#endregion ICONS

			#region ASSETS

			dict = ConvertToDict(TAG_ASSETS, data);
			if (dict != null) {
				TryParseType(TAG_ASSET_CH_BOSS_LOCATION, dict, ref storage.Assets.BossChallengeLocationGraphicsID);
				TryParseType(TAG_ASSET_UNIVERSAL_CHEST, dict, ref storage.Assets.UniversalChestGraphicID);
			}

			#endregion ASSETS
			
			#region GLYPHS
			// Glyph, smelt and boost sections are handed to helper methods that walk keys named
			// after item qualities.
			var glyphsCraftingDict = ConvertToDict(TAG_GLYPH_CRAFTING, data);
			if (glyphsCraftingDict != null) {
				GlyphCraftingParser(glyphsCraftingDict, storage);
			}



			#endregion //GLYPHS

			#region CRAFTING SMELT
			var craftingSmeltDict = ConvertToDict(TAG_CRAFTING_SMELT, data);
			if (craftingSmeltDict != null) {
				ParseCraftingSmelt(craftingSmeltDict, storage);
			}
			#endregion

			#region CRAFTING ITEM BOOST
			var craftingBoostDict = ConvertToDict(TAG_CREAFTING_BOOST, data);
			if (craftingBoostDict != null) {
				ParseCraftingItemBoost(craftingBoostDict, storage);
			}
			#endregion

			#region JOURNEY COMPLETE REWARD

			// Journey completion rewards are replaced as a whole only when the list is present, so
			// a missing list keeps the previous rewards.
			var journeyCompleteRewards = ConvertToList(TAG_JOURNEY_COMPLETE_REWARD, data);
			if (journeyCompleteRewards != null) {
				storage.JourneyCompleteRewards.Clear();
				storage.JourneyCompleteRewards.AddRange(_templateRewardParser.ParseMultipleItems(journeyCompleteRewards, true));
			}

			#endregion

			#region WATCH ADS
			// Holds daily ad limits and rewards, including the energy ad keys that are grouped
			// with the constants tags.
			var watchAds = ConvertToDict(TAG_WATCH_ADS, data);
			if (watchAds != null)
			{
				TryParseType(TAG_WATCH_ADS_DAILY_LIMIT, watchAds, ref storage.WatchAds.DailyLimit);
				TryParseType(TAG_WATCH_ADS_PREMIUM_PER_VIEW, watchAds, ref storage.WatchAds.PremiumPerViewed);
				TryParseType(TAG_ENERGY_WATCH_ADS_AMOUNT, watchAds, ref storage.WatchAds.WatchAdsEnergyAmount);
				TryParseType(TAG_ENERGY_WATCH_ADS_DAILY_LIMIT, watchAds, ref storage.WatchAds.WatchAdsEnergyMaxUses);
				TryParseType(TAG_WATCH_ADS_JOURNEY_TIME_LIMIT, watchAds, ref storage.WatchAds.WatchAdsJourneytTimeLimit);
				TryParseType(TAG_WATCH_ADS_JOURNEY_SHORTEN_MIN, watchAds, ref storage.WatchAds.WatchAdsJourneyShortenMin);
				TryParseType(TAG_WATCH_ADS_BANK_BONUS_LIMIT, watchAds, ref storage.WatchAds.WatchAdsBankBonusLimit);
				TryParseType(TAG_WATCH_ADS_BANK_GOLD_BONUS_PER, watchAds, ref storage.WatchAds.WatchAdsBankGoldBonusPer);
				TryParseType(TAG_WATCH_ADS_SPIN_LIMIT, watchAds, ref storage.WatchAds.WatchAdsSpinLimit);
				// This key is written as a literal here instead of through a tag constant.
				TryParseType("journey_shorten_ars1_delta_min", watchAds, ref storage.WatchAds.Ars1WatchAdsJourneyShortenMin);
			}

			#endregion WATCH ADS
			
			#region PVP

			// ParsePvp and ParseCollections are called only when their section dictionaries are
			// present.
			var pvp = ConvertToDict(TAG_PVP, data);
			if (pvp != null) ParsePvp(pvp, storage);

			#endregion

			#region COLLECTIONS

			var collections = ConvertToDict(TAG_COLLECTIONS, data);
			if (collections != null) ParseCollections(collections, storage);

			#endregion
		}

		/// <summary>
		/// Rebuilds SmeltConfig from a dictionary whose keys are quality names and whose values are
		/// counts. The map is cleared first even when data is null, so a null argument leaves it
		/// empty. ParseData calls this only with a non-null dictionary.
		/// </summary>
		public void ParseCraftingSmelt(Dictionary<string, object> data, ConfigData storage) {
			storage.SmeltConfig.Clear();
			if (data != null) {
				foreach (KeyValuePair<string, object> keyval in data.Each()) {
					// Keys are mapped through ServerDictionary.GearItemQuality, and any key that
					// maps to Unknown is skipped, so unrecognised entries add nothing.
					GearItem.ItemQuality itemQ = ServerDictionary.GearItemQuality(keyval.Key);
					if (itemQ == GearItem.ItemQuality.Unknown) {
						continue;
					}

					// The count starts at 0, so 0 is what gets stored for a recognised quality
					// unless TryParseType assigns a value.
					var parsedCount = 0; //by default 0
					TryParseType(keyval.Key, data, ref parsedCount);
					storage.SmeltConfig.Add(itemQ, parsedCount);
				}
			}
		}

		/// <summary>
		/// Notify GameMaster that ConfigData have been parsed
		/// </summary>
		public override void NotifyFinished() {
			// Raises ConfigChanged so code listening on GameMaster.Events can pick up the newly
			// parsed values.
			GameMaster.Events.Rise(GameEventType.ConfigChanged);
		}
		
		/// <summary>
		/// Returns the config object held by GameMaster.World instead of a new instance.
		/// </summary>
		public override GameConfig GetTargetObject() {
			return GameMaster.World.Config;
		}
		
		public override void SetTargetObject(GameConfig obj) {
		}

		/// <summary>
		/// Reads the per-level boost percent, then rebuilds Boost.Limits from the nested "limits"
		/// dictionary. The limits map is cleared even when "limits" is missing, so the map then
		/// ends up empty.
		/// </summary>
		void ParseCraftingItemBoost(Dictionary<string,object> craftingBoostDict, ConfigData storage ) {

			if (craftingBoostDict == null) {
				return;
			}

			TryParseType(TAG_CRAFTING_BOOST_PERCENT_PER_LEVEL, craftingBoostDict, ref storage.Boost.ItemStrongerPerLevelPercent);
			storage.Boost.Limits.Clear();
			var limitDict = ConvertToDict(TAG_CRAFTING_BOOST_LIMITS, craftingBoostDict);
			if (limitDict != null) {
				foreach (var keyval in limitDict.Each()) {
					GearItem.ItemQuality itemQ = ServerDictionary.GearItemQuality(keyval.Key);
					if (itemQ == GearItem.ItemQuality.Unknown) {
						continue;
					}

					var parsedCount = 0; //by default 0
					TryParseType(keyval.Key, limitDict, ref parsedCount);
					// Assignment through the indexer means two keys that map to the same quality
					// leave the later value in place, with no error.
					storage.Boost.Limits[itemQ] = parsedCount;
				}
			}
			
		}


		/// <summary>
		/// Fills the glyph next-level and points tables, one list per quality, each stored at the
		/// index given by the quality's numeric value. Only qualities found in the input are
		/// written here; tables already held for other qualities are not cleared by this method.
		/// </summary>
		void GlyphCraftingParser(Dictionary<string, object> glyphsCraftingDict, ConfigData storage) {
			var nextLevelPointsDict = ConvertToDict(TAG_GLYPH_NEXT_LEVEL_POINTS, glyphsCraftingDict);
			if (nextLevelPointsDict != null) {
				foreach (var keyval in nextLevelPointsDict.Each()) {
					GearItem.ItemQuality itemQ = ServerDictionary.GearItemQuality(keyval.Key);
					if (itemQ == GearItem.ItemQuality.Unknown) {
						continue;
					}

					var valsList = ConvertToList(keyval.Key, nextLevelPointsDict);
					var levelsTable = new List<int>();
					
					// Each element is converted to int in order, so a server list [10, 25, 50]
					// becomes the table [10, 25, 50] for that quality.
					for (int i = 0, cnt = valsList.Count; i < cnt; i++) {
						var val = valsList[i].ConvertToObject<int>();
						levelsTable.Add(val);
					}

					storage.GlyphsCraftingConfig.NextLevelPoints[(int)itemQ] = levelsTable;
				}
			}

			// Same pattern as the next-level table, but for the "glyph_points" dictionary and
			// PointsForLevel.
			var pointsDict = ConvertToDict(TAG_GLYPH_POINTS, glyphsCraftingDict);
			if (pointsDict != null) {
				foreach (var keyval in pointsDict.Each()) {
					GearItem.ItemQuality itemQ = ServerDictionary.GearItemQuality(keyval.Key);
					if (itemQ == GearItem.ItemQuality.Unknown) {
						continue;
					}

					var valsList = ConvertToList(keyval.Key, pointsDict);
					var pointsTable = new List<int>();

					for (int i = 0, cnt = valsList.Count; i < cnt; i++) {
						var val = valsList[i].ConvertToObject<int>();
						pointsTable.Add(val);
					}

					storage.GlyphsCraftingConfig.PointsForLevel[(int)itemQ] = pointsTable;
					
				}
			}
		}

		/// <summary>
		/// Reads the league count, the unranked promotion rewards and the arena graphics id, then
		/// rebuilds LeagueDrops from the "leagues_drops" list.
		/// </summary>
		void ParsePvp(Dictionary<string, object> data, ConfigData storage) {
			
			if (data == null)
				return;

			// LeagueDrops is cleared before the scalar fields are read, so it stays empty if
			// "leagues_drops" is missing.
			storage.PVP.LeagueDrops.Clear();

			TryParseType(TAG_PVP_LEAGUE_LEVELS, data, ref storage.PVP.PvpLeaguesCount);
			TryParseType(TAG_PVP_UNRANKED_PROMOTION_PREMIUM_REWARD, data, ref storage.PVP.PvpUnrankedPromotionPremiumReward);
			TryParseType(TAG_PVP_UNRANKED_PROMOTION_PVP_CURRENCY_REWARD, data, ref storage.PVP.PvpUnrankedPromotionPvpCurrencyReward);
			TryParseType(TAG_PVP_ARENA_LOCATION_GRAPHICS_ID, data, ref storage.PVP.ArenaLocationGraphicsID);
			
			var drops = ConvertToList(TAG_PVP_LEAGUE_DROPS, data);
			if (drops != null) {
				foreach (object obj in drops.Each()) {
					// Starts at 0, so an element that TryConvert does not assign still adds a 0.
					// LeagueDrops therefore keeps the same length and positions as the server
					// list.
					var parsedCount = 0;
					obj.TryConvert(ref parsedCount);
					storage.PVP.LeagueDrops.Add(parsedCount);
				}
			}

		}

		/// <summary>
		/// Configures exactly two collections from parallel lists: slot lists per collection, plus
		/// cost and currency lists that hold one entry for each collection.
		/// </summary>
		void ParseCollections(Dictionary<string, object> data, ConfigData storage) {

			var slots1List = ConvertToList(TAG_COLLECTIONS_SLOTS_1, data);
			var slots2List = ConvertToList(TAG_COLLECTIONS_SLOTS_2, data);
			var unlockCostList = ConvertToList(TAG_COLLECTIONS_UNLOCK_COST, data);
			var upgradeCostList = ConvertToList(TAG_COLLECTIONS_UPGRADE_COST, data);
			var unlockCurrencyList = ConvertToList(TAG_COLLECTIONS_UNLOCK_CURRENCY, data);

			// All five lists must be present, and the cost and currency lists need at least two
			// entries. Otherwise the method returns before touching storage.Collections, so a
			// partial section leaves the old collections unchanged.
			if (slots1List == null || slots2List == null || unlockCostList == null || 
				upgradeCostList == null || unlockCurrencyList == null || 
				unlockCostList.Count < 2 || upgradeCostList.Count < 2 || unlockCurrencyList.Count < 2)
				return;

			// Existing entries are reused when there are already two, and any other count is
			// replaced with two fresh Collection objects.
			if (storage.Collections.Count != 2)
			{
				storage.Collections.Clear();
				storage.Collections.Add(new ConfigData.Collection());
				storage.Collections.Add(new ConfigData.Collection());
			}

			var col1 = storage.Collections[0];
			var col2 = storage.Collections[1];
			
			// The unlock level difference list is optional: index 0 feeds the first collection and
			// index 1 the second.
			var unlockLevelDiffList = ConvertToList(TAG_COLLECTIONS_NEXT_SLOT_UNLOCK_DLVL, data);
			if (unlockLevelDiffList != null)
			{
				TryParseFromList(0, unlockLevelDiffList, ref col1.NextSlotUnlockLevelDiff);
				TryParseFromList(1, unlockLevelDiffList, ref col2.NextSlotUnlockLevelDiff);
			}

			// Slot types are rebuilt from scratch, and each string is mapped through
			// ServerDictionary.GetCollectionStatType. A slot list may be empty, which leaves that
			// collection with no slot types.
			col1.SlotTypes.Clear();
			for (var i = 0; i < slots1List.Count; i++)
				col1.SlotTypes.Add(ServerDictionary.GetCollectionStatType(slots1List[i].ConvertToObject<string>()));

			col2.SlotTypes.Clear();
			for (var i = 0; i < slots2List.Count; i++)
				col2.SlotTypes.Add(ServerDictionary.GetCollectionStatType(slots2List[i].ConvertToObject<string>()));

			// Index 0 goes to the first collection and index 1 to the second, so an unlock cost
			// list [100, 250] gives UnlockCost 100 and 250. Any entries beyond the second are
			// ignored.
			col1.UnlockCost = unlockCostList[0].ConvertToObject<int>();
			col2.UnlockCost = unlockCostList[1].ConvertToObject<int>();
			col1.UpgradeCost = upgradeCostList[0].ConvertToObject<int>();
			col2.UpgradeCost = upgradeCostList[1].ConvertToObject<int>();
			// Currency template ids are converted to uint, while the costs above are converted to
			// int.
			col1.CurrencyTemplateID = unlockCurrencyList[0].ConvertToObject<uint>();
			col2.CurrencyTemplateID = unlockCurrencyList[1].ConvertToObject<uint>();
		}

	}
}
