/*
 * Keeps the client's persistent preferences and "seen" records as keyed Setting fields, plus a few
 * plain static flags that last only for the process. Load runs at startup: while the conversion
 * has not yet run, it migrates older PlayerData entries and old keys through ConvertFromOld. It
 * then copies several settings into runtime subsystems and restores the session time.
 * InitBadgeData seeds the seen lists once from the current game state. The Mark/Is methods keep
 * those lists current afterwards. SaveToFile writes the session time and flushes the stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Questland;
using Tornelia.Stone;
using Tornelia.Stone.Collections;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
	public static class GameplaySettings
	{
		/// <summary>
		/// Gets one line per conversion attempt, success or failure, from the Convert helpers.
		/// PrintConversionLogAndClearIt reports it and empties it.
		/// </summary>
		private static readonly List<string> _convertLog = new List<string>();

		/// <summary>
		/// Counts only failed conversions. The success count printed in the log is the log length
		/// minus this number.
		/// </summary>
		private static int _conversionErrorsCount;

		public const float AUTO_ATTACK_BATTLE_SPEED = 1.4f;

		public static bool BootUp = true;

		public static bool AnimateIcons;

		public static BattleDifficulty LastPlayedDifficulty = BattleDifficulty.Normal;

		public static long SelectedUniversalKey;

		public static bool WatchAdSpinEnabled = true;

		public static bool NewsAvailable = true;

		public static int LastSpecialOfferID;

		/// <summary>
		/// Item IDs seen in the current run only; never persisted. IsSessionNew checks it together
		/// with the persisted _itemsSeen list.
		/// </summary>
		private static readonly HashSet<long> _sessionItemsSeen = new HashSet<long>();

		/// <summary>
		/// Restored from _lastSessionTime in Load, changed by ModifySessionTime, and written back
		/// by SaveSessionTime.
		/// </summary>
		private static float _sessionTime;

		/// <summary>
		/// Migration step counter for ConvertFromOld. Each step runs only while the stored value is
		/// below its number and then raises it. A stored value below 1 therefore runs all four
		/// steps in order.
		/// </summary>
		private static readonly Setting<int> _converted = new Setting<int>("gs_converted");

		public static readonly Setting<bool> ShowHeroHelm = new Setting<bool>("gs_show_hero_helm", true);

		public static readonly Setting<bool> AnimatingHeroAvatar = new Setting<bool>("gs_animating_hero_avatar");

		public static readonly Setting<bool> EnableFemaleCharacter = new Setting<bool>("gs_female_character_enabled");

		public static readonly Setting<bool> DevClient = new Setting<bool>("dev_client", true);

		/// <summary>
		/// The key ends with an underscore because ConvertFromOld looks up the old PlayerData entry
		/// as this key plus the server type name, for example "gs_device_token_Prod".
		/// </summary>
		public static readonly Setting<string> DeviceToken = new Setting<string>("gs_device_token_");

		public static readonly Setting<bool> HeroCreated = new Setting<bool>("gs_hero_created_");

		public static readonly Setting<uint> LastHeroID = new Setting<uint>("gs_last_hero_id");

		public static readonly Setting<string> LastHeroName = new Setting<string>("gs_last_hero_name");

		public static readonly Setting<string> UnwantedDeviceToken = new Setting<string>("gs_unwanted_device_token");

		public static readonly Setting<string> UserID = new Setting<string>("gs_user_id_");

		public static readonly Setting<string> ServerPlayerID = new Setting<string>("gs_server_player_id");

		public static readonly Setting<BattleAttackMode> AutoBattle = new Setting<BattleAttackMode>("gs_auto_battle_mode", BattleAttackMode.Manual);

		public static readonly Setting<int> TutorialVersion = new Setting<int>("gs_tutorial_version");

		public static readonly Setting<bool> ShowEquippedOrbsInventory = new Setting<bool>("gs_show_equipped_orbs_inventory");

		public static readonly Setting<bool> ShowEquippedOrbsSwap = new Setting<bool>("gs_show_equipped_orbs_swap");

		public static readonly Setting<bool> AskedForNotifications = new Setting<bool>("gs_asked_for_notifications");

		/// <summary>
		/// The default comes from DefaultLogVerbose, which returns IsEditor(), so it is false.
		/// </summary>
		public static readonly Setting<bool> LogVerbose = new Setting<bool>("gs_log_verbose_v2", DefaultLogVerbose());

		public static readonly Setting<bool> LogEntity = new Setting<bool>("gs_log_entity");

		public static readonly Setting<bool> LogJobStackTrace = new Setting<bool>("gs_log_job_st", true);

		public static readonly Setting<bool> ProfilerEnabled = new Setting<bool>("gs_profiler");

		public static readonly Setting<bool> CollectTexturesInfo = new Setting<bool>("gs_collect_textures_info");

		public static readonly Setting<ItemFilter> PartsFilter = new Setting<ItemFilter>("gs_item_parts_filter");

		public static readonly Setting<ItemFilter> PetsFilter = new Setting<ItemFilter>("gs_item_pets_filter");

		public static readonly Setting<int> CurrentPetConfig = new Setting<int>("gs_current_pet_configuration_number");

		/// <summary>
		/// The AfterSet hook copies every new value into ResourcesManager.LoggingEnabled. Load also
		/// copies the stored value at startup, so the two stay in step.
		/// </summary>
		public static readonly Setting<bool> IsAssetLogEnabled = new Setting<bool>("gs_asset_log")
		{
			AfterSet = delegate(bool enabled)
			{
				ResourcesManager.LoggingEnabled = enabled;
			}
		};

		public static readonly Setting<int> LastViewedEventPopup = new Setting<int>("gs_last_viewed_event_popup");

		public static readonly Setting<Dictionary<int, Dictionary<int, Dictionary<int, long>>>> ChallengeCraftSave = new Setting<Dictionary<int, Dictionary<int, Dictionary<int, long>>>>("gs_challenge_craft_v1");

		public static readonly Setting<Dictionary<int, Dictionary<int, ItemFilter>>> ChallengeCraftFilters = new Setting<Dictionary<int, Dictionary<int, ItemFilter>>>("gs_challenge_craft_filters_v1");

		public static readonly Setting<bool> LocalisationTest = new Setting<bool>("gs_localisation_test");

		public static readonly Setting<List<int>> DialogsSeen = new Setting<List<int>>("gs_dialogs_v2");

		private static readonly Setting<List<uint>> _seenParts = new Setting<List<uint>>("gs_seen_parts_v3");

		private static readonly Setting<List<uint>> _seenPartsHomeBadge = new Setting<List<uint>>("gs_seen_parts_home_badge");

		public static readonly Setting<List<uint>> QuestsSeen = new Setting<List<uint>>("gs_quests_viewed_v2");

		private static readonly Setting<List<long>> _itemsSeen = new Setting<List<long>>("gs_items_viewed_v2");

		public static readonly Setting<List<long>> PremiumShopItemsSeen = new Setting<List<long>>("gs_premium_shop_items_seen");

		public static readonly Setting<List<int>> NewsSeen = new Setting<List<int>>("gs_news_viewed_v2");

		public static readonly Setting<List<int>> NewsContentSeen = new Setting<List<int>>("gs_news_summary_viewed_v2");

		public static readonly Setting<List<int>> NewsTopSeen = new Setting<List<int>>("gs_newstop_viewed_v2");

		public static readonly Setting<List<int>> NewsTopForcedOpen = new Setting<List<int>>("gs_newstop_forcedopen_v2");

		/// <summary>
		/// The default is IsEditor(), which returns false.
		/// </summary>
		public static readonly Setting<bool> UseLatestGraphics = new Setting<bool>("gs_use_latest_graphics", IsEditor());

		public static readonly Setting<List<uint>> ItemShopLastSeenItems = new Setting<List<uint>>("gs_item_shop_last_seen_items");

		public static readonly Setting<Device.MemoryEfficiency> ForcedMemoryEfficiency = new Setting<Device.MemoryEfficiency>("gs_forced_mem_efficiency");

		/// <summary>
		/// The default language is read from the device once, when the static fields are
		/// initialised.
		/// </summary>
		public static readonly Setting<string> LanguageCode = new Setting<string>("gs_lang_v4", DefaultLanguageCode());

		public static readonly Setting<int> LastPvpRecalculationDay = new Setting<int>("gs_last_league_recalculate_day");

		public static readonly Setting<List<long>> MergeReadyParts = new Setting<List<long>>("gs_merge_ready_parts_v2");

		public static readonly Setting<List<StoredTransactionData>> TransactionSubIDs = new Setting<List<StoredTransactionData>>("gs_trans_sub_ids");

		public static readonly Setting<Dictionary<CollectionsType, int>> CollectionBadges = new Setting<Dictionary<CollectionsType, int>>("gs_collection_badges_save");

		public static readonly Setting<List<uint>> OldExtractRecipies = new Setting<List<uint>>("gs_extract_old_recipes_v2");

		public static readonly Setting<List<uint>> NewExtractRecipies = new Setting<List<uint>>("gs_extract_new_recipes_v2");

		public static readonly Setting<string> FakeDeviceID = new Setting<string>("temp_device_id");

		public static readonly Setting<List<string>> ConsoleHistory = new Setting<List<string>>("console_command_history_key");

		public static readonly Setting<List<NotificationManager.NotificationData>> ScheduledNotifications = new Setting<List<NotificationManager.NotificationData>>("ns_all_notifs_v2");

		public static readonly Setting<bool> AreRankingDetailsEnabled = new Setting<bool>("gs_are_ranking_details_enabled");

		public static readonly Setting<bool> IsNewBattleLogEnabled = new Setting<bool>("gs_new_battle_log_enabled_v2", true);

		public static readonly Setting<bool> TurnOffInitialDownloading = new Setting<bool>("gs_no_initial_downloading");

		public static readonly Setting<Dictionary<BarterShopType, double>> TradeShopVisitTimes = new Setting<Dictionary<BarterShopType, double>>("gs_trade_shop_visit_times");

		public static readonly Setting<Dictionary<int, double>> CraftItemsSeen = new Setting<Dictionary<int, double>>("gs_last_seen_craft_items_times");

		public static readonly Setting<bool> ShowEquippedGearsInCollection = new Setting<bool>("gs_show_equipped_gears_in_collection");

		public static readonly Setting<Dictionary<int, double>> CraftTabsVisitTimes = new Setting<Dictionary<int, double>>("gs_craft_tabs_visit_times");

		public static readonly Setting<double> SocialLoginCheckTimestamp = new Setting<double>("gs_social_login_check_ts");

		public static RegionType TemporaryRegion = RegionType.Unknown;

		public static readonly Setting<List<NetworkBasicSnapshot>> NetworkBasicSnapshots = new Setting<List<NetworkBasicSnapshot>>("gs_basic_snapshots");

		public static readonly Setting<List<NetworkRequestSnapshot>> NetworkRequestSnapshots = new Setting<List<NetworkRequestSnapshot>>("gs_request_snapshot");

		public static readonly Setting<Dictionary<int, List<SubeventType>>> EventsSeen = new Setting<Dictionary<int, List<SubeventType>>>("gs_events_seen");

		public static readonly Setting<uint> ShowedPrevBossID = new Setting<uint>("gs_prev_boss_rank_showed");

		public static readonly Setting<List<int>> SeenQuestsGroups = new Setting<List<int>>("gs_seen_quests_groups", new List<int>());

		public static readonly Setting<List<int>> QuestsGroupsWithPlayedDialogues = new Setting<List<int>>("gs_quests_groups_played_dialogues");

		public static readonly Setting<int> QuestsGroupToShowOnNextEnter = new Setting<int>("gs_quests_group_show_on_next_enter");

		public static readonly Setting<bool> InitialCataclysmTutorialWholeStarted = new Setting<bool>("gs_initial_cataclysm_whole_started");

		public static readonly Setting<bool> Cataclysm = new Setting<bool>("gs_cataclysm");

		public static readonly Setting<GuildSearchFilter> GuildSearchFilter = new Setting<GuildSearchFilter>("gs_guild_search_filter", new GuildSearchFilter());

		public static readonly Setting<int> LastGuildID = new Setting<int>("gs_guild_last_id");

		public static readonly Setting<int> LastGuildBoardUpdateTimestamp = new Setting<int>("gs_guild_last_board", 0);

		public static readonly Setting<string> GuildBoard = new Setting<string>("gs_guild_board", string.Empty);

		public static readonly Setting<double> GuildShopLastOpened = new Setting<double>("gs_guild_shop_last_opened", 0.0);

		public static readonly Setting<Dictionary<string, double>> ChatLastSeen = new Setting<Dictionary<string, double>>("gs_chat_last_seen");

		public static readonly Setting<Dictionary<int, double>> PrivateContactsLastSeen = new Setting<Dictionary<int, double>>("gs_chat_priv_contacts_seen");

		public static readonly Setting<Dictionary<int, double>> PrivateContactsLastRead = new Setting<Dictionary<int, double>>("gs_chat_priv_contacts_read");

		public static readonly Setting<int> ChatTab = new Setting<int>("gs_chat_tab");

		public static readonly Setting<bool> TestPurchaseNoVerificationRespose = new Setting<bool>("gs_test_purchase_no_verification_response", false);

		public static readonly Setting<bool> TestPurchaseVerificationNotSend = new Setting<bool>("gs_test_purchase_verification_not_send", false);

		public static readonly Setting<List<uint>> ItemsIndexSeenItems = new Setting<List<uint>>("gs_items_index_seen_v2");

		public static readonly Setting<List<uint>> ItemsIndexSeenHomeBadge = new Setting<List<uint>>("gs_items_index_seen_home_badge_v2");

		public static readonly Setting<List<uint>> ItemsIndexSeenOrbsBadge = new Setting<List<uint>>("gs_items_index_seen_orbs_badge_v2");

		public static readonly Setting<Dictionary<WearableType, List<uint>>> ItemsIndexSeenItemsType = new Setting<Dictionary<WearableType, List<uint>>>("gs_items_index_seen_items_type_v2");

		/// <summary>
		/// Only these three inventory types have a default sort order. Any other type is absent
		/// from the default dictionary.
		/// </summary>
		public static readonly Setting<Dictionary<InventoryType, InventorySort>> InventorySorting = new Setting<Dictionary<InventoryType, InventorySort>>("gs_inventory_sorting", new Dictionary<InventoryType, InventorySort>
		{
			{
				InventoryType.Items,
				InventorySort.FromServer
			},
			{
				InventoryType.Glyphs,
				InventorySort.Rarity
			},
			{
				InventoryType.Schemes,
				InventorySort.PartsAmount
			}
		});

		public static readonly Setting<bool> IsLegalApk = new Setting<bool>("gs_is_apk_legal", true);

		public static readonly Setting<bool> IsBatterySavingEnabled = new Setting<bool>("gs_battery_saving_enabled", false);

		public static readonly Setting<double> LastGameCenterCheckTimestamp = new Setting<double>("gs_last_game_center_check_timestamp", 0.0);

		public static readonly Setting<bool> TestDots = new Setting<bool>("gs_test_dots");

		public static readonly Setting<uint> DotIcons = new Setting<uint>("gs_dot_icons");

		public static readonly Setting<Dictionary<int, int>> DotsEquipped = new Setting<Dictionary<int, int>>("gs_srunes_equipped", new Dictionary<int, int>
		{
			{ 1, 5000001 },
			{ 2, 5000002 },
			{ 3, 5000003 }
		});

		public static readonly Setting<bool> ChestTransformIntoPartsToggle = new Setting<bool>("gs_chest_trans_toggle");

		public static readonly Setting<int> SecondsToDonateInGuild = new Setting<int>("gs_guild_seconds_to_donate_in");

		public static readonly Setting<Dictionary<string, bool>> GuildTributeBadgeSeen = new Setting<Dictionary<string, bool>>("gs_guild_tribute_badge_seen");

		public static readonly Setting<bool> GuildDonationsBadgeSeen = new Setting<bool>("gs_guild_donations_badge_seen");

		public static readonly Setting<List<bool>> MilestonesBadgeState = new Setting<List<bool>>("gs_milestones_badge_state");

		public static readonly Setting<bool> BadgeDataInitialized = new Setting<bool>("gs_badge_data_initialized", true);

		public static readonly Setting<bool> ForceFirebase = new Setting<bool>("dev_force_firebase");

		public static readonly Setting<List<int>> SeenQuestEvents = new Setting<List<int>>("gs_seen_quest_events", new List<int>());

		public static readonly Setting<QuestType> LastQuestType = new Setting<QuestType>("last_quest_type", Questland.QuestType.Quest);

		public static readonly Setting<Dictionary<NotificationManager.NotificationType, string>> CustomNotificationMessages = new Setting<Dictionary<NotificationManager.NotificationType, string>>("gs_custom_notification_messages", new Dictionary<NotificationManager.NotificationType, string>());

		public static readonly Setting<bool> EnableBugReporter = new Setting<bool>("gs_use_bug_reporter", false);

		/// <summary>
		/// BeforeSet returns Mathf.Max(10, value), so setting 5 yields 10 while 120 stays 120. The
		/// default from DefaultFPS is 60.
		/// </summary>
		public static readonly Setting<int> FPS = new Setting<int>("fps_target_v3", DefaultFPS())
		{
			BeforeSet = (int value) => Mathf.Max(10, value)
		};

		/// <summary>
		/// BeforeSet has a side effect besides returning the value unchanged. None is kept in
		/// storage, but it switches NetworkManager to DotNet. Any other value is applied to
		/// NetworkManager directly.
		/// </summary>
		public static readonly Setting<QuestlandWebRequestApi> ForcedWebRequestApi = new Setting<QuestlandWebRequestApi>("gs_forced_web_api_v2", QuestlandWebRequestApi.None)
		{
			BeforeSet = delegate(QuestlandWebRequestApi value)
			{
				// None means no forced API, so the runtime gets DotNet as its concrete choice.
				if (value == QuestlandWebRequestApi.None)
				{
					NetworkManager.CurrentWebRequestApi = QuestlandWebRequestApi.DotNet;
				}
				else
				{
					NetworkManager.CurrentWebRequestApi = value;
				}
				return value;
			}
		};

		/// <summary>
		/// The default comes from DefaultServerType, which yields Prod while IsProd returns true.
		/// </summary>
		public static readonly Setting<ServerType> StoredServerType = new Setting<ServerType>("gs_server_type_v2", DefaultServerType());

		/// <summary>
		/// After a region change the cached network settings are cleared, so the next use reads
		/// them for the new region.
		/// </summary>
		public static readonly Setting<RegionType> Region = new Setting<RegionType>("gs_region_v3", RegionType.Unknown)
		{
			AfterSet = delegate(RegionType value)
			{
				NetworkSettings.ClearCachedSettings();
			}
		};

		/// <summary>
		/// DefaultServerType reads this only after its IsProd check fails.
		/// </summary>
		public static ServerType? ForcedServerType;

		/// <summary>
		/// BeforeSet clamps negative values to 0, so a stored session time is never below zero.
		/// </summary>
		private static readonly Setting<float> _lastSessionTime = new Setting<float>("gs_last_session_time_v2")
		{
			BeforeSet = (float value) => Mathf.Max(0f, value)
		};

		/// <summary>
		/// When a set passes more than 100 IDs, the first ten are removed. Only one trim happens
		/// per set: 101 entries become 91, and 150 entries become 140.
		/// </summary>
		public static readonly Setting<List<int>> InfoNewsSeen = new Setting<List<int>>("gs_viewed_news_info_ids")
		{
			BeforeSet = delegate(List<int> value)
			{
				if (value.Count > 100)
				{
					value.RemoveRange(0, 10);
				}
				return value;
			}
		};

		/// <summary>
		/// Same trimming rule with a limit of 20: a list of 21 is cut to 11 by dropping its first
		/// ten entries.
		/// </summary>
		public static readonly Setting<List<int>> BattleEventsSeen = new Setting<List<int>>("gs_viewed_battle_event_ids")
		{
			BeforeSet = delegate(List<int> value)
			{
				if (value.Count > 20)
				{
					value.RemoveRange(0, 10);
				}
				return value;
			}
		};

		/// <summary>
		/// Same rule as BattleEventsSeen: more than 20 entries loses its first ten.
		/// </summary>
		public static readonly Setting<List<int>> BattleEventMultiplierSeen = new Setting<List<int>>("gs_viewed_battle_event_multiplier_ids")
		{
			BeforeSet = delegate(List<int> value)
			{
				if (value.Count > 20)
				{
					value.RemoveRange(0, 10);
				}
				return value;
			}
		};

		/// <summary>
		/// C# runs every static field initializer above before this body. The Setting fields
		/// therefore already exist when ErrorLogger's static initialization is forced.
		/// </summary>
		static GameplaySettings()
		{
			ErrorLogger.ForceStaticInitialization();
		}

		/// <summary>
		/// Set to true at the end of ConvertFromOld. Load runs the conversion only while this is
		/// false.
		/// </summary>
		public static bool IsConvertedFromPlayerPrefs { get; private set; }

		/// <summary>
		/// Deletes the stored identity and server settings, clears the whole default store, and
		/// then generates a new fake device ID, so the next login starts without the previous
		/// account data.
		/// </summary>
		public static void ResetServerInfo()
		{
			DeviceToken.Delete();
			HeroCreated.Delete();
			UnwantedDeviceToken.Delete();
			UserID.Delete();
			ServerPlayerID.Delete();
			StoredSettings.Default.Clear();
			Device.GenerateFakeID();
		}

		/// <summary>
		/// DefaultFPS, DefaultLogVerbose, DefaultServerType and the UseLatestGraphics default all
		/// branch on this value.
		/// </summary>
		public static bool IsEditor()
		{
			return false;
		}

		public static bool IsProd()
		{
			return true;
		}

		/// <summary>
		/// IsEditor returns false, so this yields 60. The 1000 branch is taken only when IsEditor
		/// returns true.
		/// </summary>
		public static int DefaultFPS()
		{
			if (!IsEditor())
			{
				return 60;
			}
			return 1000;
		}

		/// <summary>
		/// The order of checks matters. IsProd wins first, so ForcedServerType is ignored while
		/// IsProd returns true. Otherwise a forced value is used, and only then does the choice
		/// fall back to Stage outside the editor or Dev inside it.
		/// </summary>
		public static ServerType DefaultServerType()
		{
			if (IsProd())
			{
				return ServerType.Prod;
			}
			if (ForcedServerType.HasValue)
			{
				return ForcedServerType.Value;
			}
			if (!IsEditor())
			{
				return ServerType.Stage;
			}
			return ServerType.Dev;
		}

		private static string DefaultLanguageCode()
		{
			return Locale.GetLanguageCodeFromDevice();
		}

		private static bool DefaultLogVerbose()
		{
			return IsEditor();
		}

		/// <summary>
		/// Finds recipes that became settable after the baseline was taken and records them as new.
		/// For example, if recipes 1, 2 and 3 are settable and OldExtractRecipies holds 1, then 2
		/// and 3 are merged into NewExtractRecipies.
		/// </summary>
		public static void UpdateNewActiveExtractRecipes()
		{
			List<ExtractRecipe> allRecipes = GameMaster.World.ExtractRecipes.GetAllRecipes();
			HashSet<uint> newActiveExtractRecipes = new HashSet<uint>();
			for (int i = 0; i < allRecipes.Count; i++)
			{
				ExtractRecipe extractRecipe = allRecipes[i];
				if (extractRecipe.IsAbleToSet())
				{
					newActiveExtractRecipes.Add(extractRecipe.ID);
				}
			}
			// Recipes that were already settable when the baseline was taken by InitExtractRecipes
			// are not treated as new.
			newActiveExtractRecipes.ExceptWith(OldExtractRecipies.Get());
			NewExtractRecipies.Modify(delegate(List<uint> saved)
			{
				// Passing through a HashSet removes duplicates between the saved list and the new
				// IDs. The resulting list order follows the set, not the saved order.
				HashSet<uint> set = new HashSet<uint>(saved);
				set.UnionWith(newActiveExtractRecipes);
				return set.ToList();
			});
		}

		/// <summary>
		/// Prunes both recipe lists through RemoveRecipies, so neither list keeps recipes that can
		/// no longer be set.
		/// </summary>
		public static void CheckRecipies()
		{
			OldExtractRecipies.Modify(RemoveRecipies);
			NewExtractRecipies.Modify(RemoveRecipies);
		}

		/// <summary>
		/// Removes an ID only when the recipe is found and IsAbleToSet is false. IDs whose lookup
		/// returns null are kept. Duplicates in the saved list also collapse through the set.
		/// </summary>
		private static List<uint> RemoveRecipies(List<uint> saved)
		{
			HashSet<uint> hashSet = new HashSet<uint>(saved);
			hashSet.RemoveWhere(delegate(uint recipeId)
			{
				ExtractRecipe recipe = GameMaster.World.ExtractRecipes.Get(recipeId, false);
				return recipe != null && !recipe.IsAbleToSet();
			});
			return new List<uint>(hashSet);
		}

		/// <summary>
		/// Replaces the seen list with the template IDs currently in the premium shop. When the
		/// shop item list is null, the stored list is left untouched.
		/// </summary>
		public static void SavePremiumShopsItems()
		{
			List<GearItem> items = GameMaster.World.Shops.PremiumShop.Items;
			if (items == null)
			{
				return;
			}
			List<long> idList = new List<long>();
			for (int i = 0; i < items.Count; i++)
			{
				idList.Add(items[i].TemplateID);
			}
			PremiumShopItemsSeen.Modify(delegate(List<long> seen)
			{
				// The list is cleared first, so after the loop it holds exactly the current shop's
				// template IDs, each once because of AddUnique.
				seen.Clear();
				for (int j = 0; j < idList.Count; j++)
				{
					seen.AddUnique(idList[j]);
				}
				return seen;
			});
		}

		/// <summary>
		/// Marks equipped and docked items as seen and prunes the persisted seen list. It then
		/// marks every gear and glyph inventory item as seen for this session.
		/// </summary>
		public static void SaveEquippedSeenItems()
		{
			ItemsIndex itemsIndex = Di.Resolve<ItemsIndex>();
			HashSet<long> hashSet = new HashSet<long>();
			List<GearItem> equippedOnHeroAndCollections = GameMaster.World.Items.GetEquippedOnHeroAndCollections();
			int i = 0;
			for (int count = equippedOnHeroAndCollections.Count; i < count; i++)
			{
				// This is checked per item. At hero level 1 every equipped item's template is also
				// marked seen in the items index.
				if (GameMaster.Hero.Stats.Level == 1)
				{
					itemsIndex.MarkItemAsSeen(equippedOnHeroAndCollections[i].TemplateID);
				}
				hashSet.Add(equippedOnHeroAndCollections[i].ID);
			}
			List<GearItem> allDockedGlyphs = GameMaster.World.Items.GetAllDockedGlyphs();
			int j = 0;
			for (int glyphCount = allDockedGlyphs.Count; j < glyphCount; j++)
			{
				hashSet.Add(allDockedGlyphs[j].ID);
			}
			GearItem.MarkSeen(hashSet);
			IEnumerable<GearItem> allItems = GameMaster.World.Items.GetAllItems();
			HashSet<long> available = new HashSet<long>();
			foreach (GearItem item in allItems)
			{
				available.Add(item.ID);
			}
			// Intersecting with the IDs of items that still exist drops entries for items no
			// longer owned, so the persisted list does not keep growing.
			_itemsSeen.Modify(delegate(List<long> seen)
			{
				HashSet<long> set = new HashSet<long>(seen);
				set.IntersectWith(available);
				return set.ToList();
			});
			// Copying into a new list first means AddRange cannot touch the collection returned by
			// GetInventoryItems.
			List<GearItem> list = new List<GearItem>(GameMaster.World.Items.GetInventoryItems(InventoryType.Gear));
			list.AddRange(GameMaster.World.Items.GetInventoryItems(InventoryType.Glyphs));
			int k = 0;
			for (int inventoryCount = list.Count; k < inventoryCount; k++)
			{
				_sessionItemsSeen.Add(list[k].ID);
				GameMaster.World.Items.MarkGearAndOrbSeen(list[k].ID);
			}
		}

		/// <summary>
		/// An item counts as new only when it is absent from both the persisted list and the
		/// session set. For example, if ID 7 is in neither, the result is true. After
		/// MarkSessionItemsSeen or MarkItemSeen covers ID 7, the result is false.
		/// </summary>
		public static bool IsSessionNew(long itemID)
		{
			if (!_itemsSeen.Get().Contains(itemID))
			{
				return !_sessionItemsSeen.Contains(itemID);
			}
			return false;
		}

		/// <summary>
		/// Records the IDs only for this session, so after a restart they count as new again unless
		/// MarkItemSeen persisted them.
		/// </summary>
		public static void MarkSessionItemsSeen(HashSet<long> items)
		{
			_sessionItemsSeen.UnionWith(items);
			foreach (long item in items)
			{
				GameMaster.World.Items.MarkGearAndOrbSeen(item);
			}
		}

		/// <summary>
		/// Persists the ID once through AddUnique and then updates the items' own seen state.
		/// </summary>
		public static void MarkItemSeen(long id)
		{
			_itemsSeen.ModifyInPlace(delegate(List<long> seen)
			{
				seen.AddUnique(id);
			});
			GameMaster.World.Items.MarkGearAndOrbSeen(id);
		}

		public static bool IsItemSeen(long id)
		{
			return _itemsSeen.Get().Contains(id);
		}

		/// <summary>
		/// Seeds every seen and badge record from the current game state. BadgeDataInitialized is
		/// set only after all the Init steps finish, so an exception partway through leaves it
		/// false and the whole sequence runs again next time.
		/// </summary>
		public static void InitBadgeData()
		{
			if (GameMaster.Flags.InitializeBadgeData && !BadgeDataInitialized.Get())
			{
				InitSeenItems();
				InitSeenIndexItems();
				InitSeenNews();
				InitExtractRecipes();
				InitGuildLastID();
				InitChatMessages();
				InitCrafts();
				BadgeDataInitialized.Set(true);
			}
		}

		/// <summary>
		/// Overwrites the seen list with the IDs of all hero items. The HashSet drops duplicate IDs
		/// before the list is saved.
		/// </summary>
		private static void InitSeenItems()
		{
			IEnumerable<GearItem> allHeroItems = GameMaster.World.Items.GetAllHeroItems();
			HashSet<long> hashSet = new HashSet<long>();
			foreach (GearItem item in allHeroItems)
			{
				hashSet.Add(item.ID);
			}
			_itemsSeen.Set(new List<long>(hashSet));
		}

		/// <summary>
		/// Marks all discovered index items as seen and fills the per-type seen lists and both
		/// badge lists from the discovered items and orbs.
		/// </summary>
		private static void InitSeenIndexItems()
		{
			ItemsIndex index = Di.Resolve<ItemsIndex>();
			HashSet<uint> discoveredItems = index.GetDiscoveredItems();
			index.MarkItemsAsSeen(discoveredItems);
			index.IntializeItemsIndexSeenItemsType();
			// Collects every declared WearableType value, so each type gets its seen list updated.
			Array values = Enum.GetValues(typeof(WearableType));
			List<WearableType> list = new List<WearableType>();
			foreach (object value in values)
			{
				list.Add((WearableType)value);
			}
			for (int i = 0; i < list.Count; i++)
			{
				WearableType type = list[i];
				// The indexer x[type] throws for a missing key. The loop therefore relies on every
				// WearableType having an entry after IntializeItemsIndexSeenItemsType has run.
				ItemsIndexSeenItemsType.Modify(delegate(Dictionary<WearableType, List<uint>> x)
				{
					HashSet<uint> set = new HashSet<uint>(x[type]);
					set.UnionWith(index.GetDiscoveredItems(type));
					x[type] = set.ToList();
					return x;
				});
			}
			ItemsIndexSeenHomeBadge.Set(new List<uint>(index.GetDiscoveredItems()));
			ItemsIndexSeenOrbsBadge.Set(new List<uint>(index.GetDiscoveredOrbs()));
		}

		/// <summary>
		/// Marks every current news and carousel entry as seen. AddRange appends without checking
		/// for IDs already stored.
		/// </summary>
		private static void InitSeenNews()
		{
			List<News> allNews = GameMaster.World.NewsFeed.GetAllNews();
			List<int> newsIds = allNews.Select((News x) => x.Id).ToList();
			NewsSeen.ModifyInPlace(delegate(List<int> list)
			{
				list.AddRange(newsIds);
			});
			NewsContentSeen.ModifyInPlace(delegate(List<int> list)
			{
				list.AddRange(newsIds);
			});
			List<NewsTop> allNewsTop = GameMaster.World.NewsCarousel.GetAllNews();
			newsIds = allNewsTop.Select((NewsTop x) => x.ID).ToList();
			NewsTopSeen.ModifyInPlace(delegate(List<int> list)
			{
				list.AddRange(newsIds);
			});
		}

		/// <summary>
		/// Stores the recipes settable right now as the baseline. UpdateNewActiveExtractRecipes
		/// later reports only recipes that became settable after this.
		/// </summary>
		private static void InitExtractRecipes()
		{
			List<ExtractRecipe> allRecipes = GameMaster.World.ExtractRecipes.GetAllRecipes();
			List<uint> list = new List<uint>();
			for (int i = 0; i < allRecipes.Count; i++)
			{
				ExtractRecipe extractRecipe = allRecipes[i];
				if (extractRecipe.IsAbleToSet())
				{
					list.Add(extractRecipe.ID);
				}
			}
			OldExtractRecipies.Set(list);
		}

		private static void InitGuildLastID()
		{
			LastGuildID.Set(GameMaster.Hero.Stats.GuildID);
		}

		/// <summary>
		/// Stamps every craft of every challenge-craft tab with the current time in both
		/// CraftItemsSeen and CraftTabsVisitTimes. Both dictionaries are keyed by craft ID here.
		/// </summary>
		private static void InitCrafts()
		{
			List<ChallengeCraftTab> all = GameMaster.World.ChallengeCrafts.Tabs.GetAll();
			// The timestamp is taken once, so every entry written by this method gets the same
			// value.
			double currentTimeStamp = Timer.Timestamp();
			for (int i = 0; i < all.Count; i++)
			{
				List<ChallengeCraft> crafts = GameMaster.World.ChallengeCrafts.GetCraftsForTab(all[i].ID);
				int j = 0;
				while (j < crafts.Count)
				{
					CraftItemsSeen.Modify(delegate(Dictionary<int, double> x)
					{
						x[crafts[j].ID] = currentTimeStamp;
						return x;
					});
					CraftTabsVisitTimes.Modify(delegate(Dictionary<int, double> x)
					{
						x[crafts[j].ID] = currentTimeStamp;
						return x;
					});
					j = j + 1;
				}
			}
		}

		/// <summary>
		/// Treats private messages received before the hero's previous activity as read, and marks
		/// the guild chats as seen now. The same dictionary is stored as both last-read and
		/// last-seen.
		/// </summary>
		private static void InitChatMessages()
		{
			Chat chat = Di.Resolve<Chat>();
			List<PrivateChatMessage> privateContacts = chat.GetPrivateContacts(false);
			Dictionary<int, double> dictionary = new Dictionary<int, double>();
			double prevActiveTimeStamp = GameMaster.Hero.Data.PrevActiveTimeStamp;
			foreach (PrivateChatMessage item in privateContacts)
			{
				if (!item.FromMe)
				{
					int senderID = item.SenderID;
					// A zero or negative previous-activity time skips every message. For example,
					// with a previous time of 1000, a message stamped 900 marks its sender read,
					// while one stamped 1100 stays unread.
					if (prevActiveTimeStamp > 0.0 && prevActiveTimeStamp > (double)item.TimestampNumber)
					{
						dictionary[senderID] = Timer.Timestamp();
					}
				}
			}
			// These two chat names become the ChatLastSeen keys, each stamped with the time of its
			// own Timer.Timestamp() call.
			List<string> chatTypes = new List<string> { "guild_info", "guild" };
			int i = 0;
			while (i < chatTypes.Count)
			{
				ChatLastSeen.Modify(delegate(Dictionary<string, double> x)
				{
					x[chatTypes[i]] = Timer.Timestamp();
					return x;
				});
				i = i + 1;
			}
			PrivateContactsLastRead.Set(dictionary);
			PrivateContactsLastSeen.Set(dictionary);
		}

		/// <summary>
		/// Builds both part-seen lists from the items index. Each discovered item that has a part
		/// template adds that part's ID once to each list.
		/// </summary>
		private static void InitializeSeenParts()
		{
			HashSet<uint> discoveredItems = Di.Resolve<ItemsIndex>().GetDiscoveredItems();
			foreach (uint item in discoveredItems)
			{
				ItemTemplate itemTemplate = GameMaster.World.ItemTemplates.FindPartForTemplateID(item);
				if (itemTemplate != null)
				{
					uint id = itemTemplate.Data.ID;
					_seenParts.ModifyInPlace(delegate(List<uint> seen)
					{
						seen.AddUnique(id);
					});
					_seenPartsHomeBadge.ModifyInPlace(delegate(List<uint> seen)
					{
						seen.AddUnique(id);
					});
				}
			}
		}

		/// <summary>
		/// When the list is empty, it is seeded from discovered items first, so parts of known
		/// items are not reported as unseen. The given ID is then added to both the general list
		/// and the home-badge list.
		/// </summary>
		public static void MarkPartAsSeen(uint templateID)
		{
			if (_seenParts.Get().Count == 0)
			{
				InitializeSeenParts();
			}
			_seenParts.ModifyInPlace(delegate(List<uint> seen)
			{
				seen.AddUnique(templateID);
			});
			_seenPartsHomeBadge.ModifyInPlace(delegate(List<uint> seen)
			{
				seen.AddUnique(templateID);
			});
		}

		/// <summary>
		/// Seeding runs on every call while the list is empty, for example when no discovered item
		/// maps to a part template.
		/// </summary>
		public static bool IsPartSeen(uint templateID)
		{
			if (_seenParts.Get().Count == 0)
			{
				InitializeSeenParts();
			}
			return _seenParts.Get().Contains(templateID);
		}

		/// <summary>
		/// The empty check looks only at the home-badge list, but InitializeSeenParts fills both
		/// lists. Afterwards the ID is added to the home-badge list alone.
		/// </summary>
		public static void MarkPartAsSeenHomeBadge(uint templateID)
		{
			if (_seenPartsHomeBadge.Get().Count == 0)
			{
				InitializeSeenParts();
			}
			_seenPartsHomeBadge.ModifyInPlace(delegate(List<uint> seen)
			{
				seen.AddUnique(templateID);
			});
		}

		public static bool IsPartSeenHomeBadge(uint templateID)
		{
			if (_seenPartsHomeBadge.Get().Count == 0)
			{
				InitializeSeenParts();
			}
			return _seenPartsHomeBadge.Get().Contains(templateID);
		}

		/// <summary>
		/// The session time is written into its setting before the stores are flushed, so the flush
		/// includes it.
		/// </summary>
		public static void SaveToFile()
		{
			SaveSessionTime();
			StoredSettings.Default.Store();
			if (Settings.Instance != null)
			{
				Settings.Instance.Store();
			}
		}

		/// <summary>
		/// Runs the old-data conversion only when the default store is initialized and the
		/// conversion has not run yet. It then pushes logging, profiler, translation-test and
		/// network settings into their subsystems.
		/// </summary>
		public static void Load()
		{
			if (StoredSettings.Default.IsInitialized && !IsConvertedFromPlayerPrefs)
			{
				StoredSettings.Default.AfterLoad = null;
				ConvertFromOld();
			}
			Translation.TestKeys = LocalisationTest.Get();
			ResourcesManager.LoggingEnabled = IsAssetLogEnabled.Get();
			ProfilerFactory.ProfilingEnabled = ProfilerEnabled.Get();
			// The stored session time is zeroed right after being read. It holds the running total
			// again only after SaveSessionTime or SaveToFile is called.
			_sessionTime = _lastSessionTime.Get();
			_lastSessionTime.Set(0f);
			CrossRegionSettings.Load();
			// Unlike the setting's BeforeSet, a stored None leaves NetworkManager's current API
			// unchanged here.
			QuestlandWebRequestApi questlandWebRequestApi = ForcedWebRequestApi.Get();
			if (questlandWebRequestApi != QuestlandWebRequestApi.None)
			{
				NetworkManager.CurrentWebRequestApi = questlandWebRequestApi;
			}
		}

		/// <summary>
		/// Migrates older data in four numbered steps, raising _converted after each so that no
		/// step repeats. Only steps 1 and 2 read PlayerData entries, so only they trigger the final
		/// SaveToFile. IsConvertedFromPlayerPrefs is set even when no step runs.
		/// </summary>
		public static void ConvertFromOld()
		{
			bool readFromPlayerPrefs = false;
			if (_converted.Get() < 1)
			{
				readFromPlayerPrefs = true;
				ConvertSetting(ShowHeroHelm, PlayerData.LoadBool);
				ConvertSetting(AnimatingHeroAvatar, PlayerData.LoadBool);
				_converted.Set(1);
			}
			if (_converted.Get() < 2)
			{
				readFromPlayerPrefs = true;
				// The server type is converted first because the five keys after it are looked up
				// with its name as a postfix.
				ConvertEnumSetting(StoredServerType);
				ConvertSetting(DeviceToken, PlayerData.LoadString, StoredServerType.Get().ToString());
				ConvertSetting(HeroCreated, PlayerData.LoadBool, StoredServerType.Get().ToString());
				ConvertSetting(UnwantedDeviceToken, PlayerData.LoadString, StoredServerType.Get().ToString());
				ConvertSetting(UserID, PlayerData.LoadString, StoredServerType.Get().ToString());
				ConvertSetting(ServerPlayerID, PlayerData.LoadString, StoredServerType.Get().ToString());
				ConvertEnumSetting(AutoBattle);
				ConvertSetting(TutorialVersion, PlayerData.LoadInt);
				ConvertSetting(ShowEquippedOrbsInventory, PlayerData.LoadBool);
				ConvertSetting(ShowEquippedOrbsSwap, PlayerData.LoadBool);
				ConvertSetting(AskedForNotifications, PlayerData.LoadBool);
				ConvertSetting(LogVerbose, PlayerData.LoadBool);
				ConvertSetting(LastViewedEventPopup, PlayerData.LoadInt);
				ConvertFromList(DialogsSeen, PlayerData.LoadList<int>);
				ConvertFromList(QuestsSeen, PlayerData.LoadList<uint>);
				// Going through Set means InfoNewsSeen's BeforeSet trim applies to the migrated
				// list as well.
				ConvertSettingNoDefault(InfoNewsSeen, PlayerData.LoadList<int>);
				ConvertSetting(LastPvpRecalculationDay, PlayerData.LoadInt);
				ConvertFromList(MergeReadyParts, PlayerData.LoadList<long>);
				ConvertTransactionSubIDs();
				ConvertCollectionBadges();
				ConvertSetting(FakeDeviceID, PlayerData.LoadString);
				// These PlayerData keys are deleted without migrating their values.
				PlayerData.Delete(LastHeroID.Key);
				PlayerData.Delete(ChallengeCraftSave.Key);
				PlayerData.Delete(ChallengeCraftFilters.Key);
				PlayerData.Delete(ScheduledNotifications.Key);
				PlayerData.Delete("gs_static_data_content");
				PlayerData.Delete("gs_static_data_crc");
				PlayerData.Delete("gs_stages_viewed");
				_converted.Set(2);
			}
			if (_converted.Get() < 3)
			{
				// Step 3 copies values from old Setting keys into CrossRegionSettings, copying
				// only the keys that exist. The finally block deletes all five old keys even if a
				// copy throws. The old notifications list is deleted without being copied.
				Setting<float> oldMusicVolume = new Setting<float>("gs_music_volume");
				Setting<float> oldSoundVolume = new Setting<float>("gs_sound_volume");
				Setting<List<NotificationManager.NotificationType>> oldNotificationsEnabled = new Setting<List<NotificationManager.NotificationType>>("gs_notifications_enabled");
				Setting<bool> oldAppReviewPopupShowed = new Setting<bool>("gs_app_review_popup_showed");
				Setting<double> oldAppReviewPopupTimestamp = new Setting<double>("gs_app_review_popup_timestamp");
				try
				{
					if (oldMusicVolume.Exists())
					{
						CrossRegionSettings.MusicVolume.Set(oldMusicVolume.Get());
					}
					if (oldSoundVolume.Exists())
					{
						CrossRegionSettings.SoundVolume.Set(oldSoundVolume.Get());
					}
					if (oldAppReviewPopupShowed.Exists())
					{
						CrossRegionSettings.AppReviewPopupShowed.Set(oldAppReviewPopupShowed.Get());
					}
					if (oldAppReviewPopupTimestamp.Exists())
					{
						CrossRegionSettings.AppReviewPopupTimestamp.Set(oldAppReviewPopupTimestamp.Get());
					}
				}
				finally
				{
					oldMusicVolume.Delete();
					oldSoundVolume.Delete();
					oldNotificationsEnabled.Delete();
					oldAppReviewPopupShowed.Delete();
					oldAppReviewPopupTimestamp.Delete();
				}
				// Not reached if a copy above throws. The exception propagates with _converted
				// still below 3, after the old keys were already deleted.
				_converted.Set(3);
			}
			if (_converted.Get() < 4)
			{
				// Step 4 turns the old hash-set settings into lists stored under the newer keys.
				ConvertFromSerializableHashSet(QuestsSeen, "gs_quests_viewed");
				ConvertFromSerializableHashSet(DialogsSeen, "gs_dialogs");
				ConvertFromSerializableHashSet(_itemsSeen, "gs_items_viewed");
				ConvertFromSerializableHashSet(NewsSeen, "gs_news_viewed");
				ConvertFromSerializableHashSet(NewsContentSeen, "gs_news_summary_viewed");
				ConvertFromSerializableHashSet(NewsTopSeen, "gs_newstop_viewed");
				ConvertFromSerializableHashSet(NewsTopForcedOpen, "gs_newstop_forcedopen");
				ConvertFromSerializableHashSet(MergeReadyParts, "gs_merge_ready_parts");
				ConvertFromSerializableHashSet(OldExtractRecipies, "gs_extract_old_recipes");
				ConvertFromSerializableHashSet(NewExtractRecipies, "gs_extract_new_recipes");
				ConvertFromSerializableHashSet(ItemsIndexSeenItems, "gs_items_index_seen");
				ConvertFromSerializableHashSet(ItemsIndexSeenHomeBadge, "gs_items_index_seen_home_badge");
				ConvertFromSerializableHashSet(ItemsIndexSeenOrbsBadge, "gs_items_index_seen_orbs_badge");
				Setting<Dictionary<WearableType, SerializableHashSet<uint>>> oldItemsIndexSeenItemsType = new Setting<Dictionary<WearableType, SerializableHashSet<uint>>>("gs_items_index_seen_items_type");
				try
				{
					if (oldItemsIndexSeenItemsType.Exists())
					{
						foreach (KeyValuePair<WearableType, SerializableHashSet<uint>> pair in oldItemsIndexSeenItemsType.Get())
						{
							// Entries with a null set are skipped, so those types keep whatever
							// the new dictionary already held.
							if (pair.Value == null)
							{
								continue;
							}
							ItemsIndexSeenItemsType.ModifyInPlace(delegate(Dictionary<WearableType, List<uint>> stored)
							{
								stored[pair.Key] = pair.Value.ToList();
							});
						}
					}
				}
				finally
				{
					oldItemsIndexSeenItemsType.Delete();
				}
				_converted.Set(4);
			}
			// Called after the steps whether or not any of them ran.
			PlayerData.ForceSave();
			IsConvertedFromPlayerPrefs = true;
			if (readFromPlayerPrefs)
			{
				SaveToFile();
			}
		}

		/// <summary>
		/// Copies an old hash-set setting into a list setting and deletes the old key in finally,
		/// even when Get or Set throws. Unlike the PlayerData helpers, it overwrites the new
		/// setting without checking whether it already exists.
		/// </summary>
		private static void ConvertFromSerializableHashSet<T>(Setting<List<T>> setting, string oldName)
		{
			Setting<SerializableHashSet<T>> oldSetting = new Setting<SerializableHashSet<T>>(oldName);
			if (!oldSetting.Exists())
			{
				return;
			}
			try
			{
				setting.Set(oldSetting.Get().ToList());
			}
			finally
			{
				oldSetting.Delete();
			}
		}

		/// <summary>
		/// Prints only when something was recorded. For example, 5 log entries with 1 failure
		/// report total 5, success 4 and failed 1, plus a separate error message. Both counters are
		/// then reset.
		/// </summary>
		public static void PrintConversionLogAndClearIt()
		{
			if (_conversionErrorsCount != 0 || _convertLog.Count != 0)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine("total: " + _convertLog.Count);
				stringBuilder.AppendLine("success: " + (_convertLog.Count - _conversionErrorsCount));
				stringBuilder.AppendLine("failed: " + _conversionErrorsCount);
				stringBuilder.AppendLine("log:");
				for (int i = 0; i < _convertLog.Count; i++)
				{
					stringBuilder.AppendLine(_convertLog[i]);
				}
				Log.Message(MessageType.Info, "settings conversion log\n", stringBuilder.ToString());
				if (_conversionErrorsCount > 0)
				{
					Log.Message(MessageType.Error, "settings conversion errors");
				}
				_conversionErrorsCount = 0;
				_convertLog.Clear();
			}
		}

		/// <summary>
		/// Does nothing when the PlayerData key is missing or the new setting already exists, so an
		/// existing value is never overwritten. The converter receives default(T) as its fallback.
		/// The old key is deleted before Set, so a failing Set still removes it.
		/// </summary>
		private static void ConvertSetting<T>(Setting<T> setting, Func<string, T, T> converter, string keyPostfix = null)
		{
			string key = setting.Key + (keyPostfix ?? string.Empty);
			if (!PlayerData.Contains(key) || setting.Exists())
			{
				return;
			}
			try
			{
				T value = converter.Invoke(key, default(T));
				PlayerData.Delete(key);
				setting.Set(value);
				// The success line ends with " => " and carries no value after it.
				_convertLog.Add("success: " + setting.Key + " => ");
			}
			catch (Exception ex)
			{
				_conversionErrorsCount++;
				_convertLog.Add("fail: " + setting.Key + "\n" + ex.Message);
			}
		}

		/// <summary>
		/// Enums are read as their names. An empty or null string deletes the old key without
		/// setting anything or writing a log line.
		/// </summary>
		private static void ConvertEnumSetting<T>(Setting<T> setting)
		{
			if (!PlayerData.Contains(setting.Key) || setting.Exists())
			{
				return;
			}
			try
			{
				string text = PlayerData.LoadString(setting.Key, null);
				PlayerData.Delete(setting.Key);
				if (!string.IsNullOrEmpty(text))
				{
					setting.Set(EnumHelper.FromString<T>(text));
					_convertLog.Add("success: " + setting.Key);
				}
			}
			catch (Exception ex)
			{
				_conversionErrorsCount++;
				_convertLog.Add("fail: " + setting.Key + "\n" + ex.Message);
			}
		}

		/// <summary>
		/// Same flow as ConvertSetting but without a key postfix, and the converter receives only
		/// the key, with no default value.
		/// </summary>
		private static void ConvertSettingNoDefault<T>(Setting<T> setting, Func<string, T> converter)
		{
			if (!PlayerData.Contains(setting.Key) || setting.Exists())
			{
				return;
			}
			try
			{
				T value = converter.Invoke(setting.Key);
				PlayerData.Delete(setting.Key);
				setting.Set(value);
				_convertLog.Add("success: " + setting.Key);
			}
			catch (Exception ex)
			{
				_conversionErrorsCount++;
				_convertLog.Add("fail: " + setting.Key + "\n" + ex.Message);
			}
		}

		/// <summary>
		/// A null list from the converter still deletes the old key, but it sets nothing and adds
		/// no log entry.
		/// </summary>
		private static void ConvertFromList<T>(Setting<List<T>> setting, Func<string, List<T>> converter)
		{
			if (!PlayerData.Contains(setting.Key) || setting.Exists())
			{
				return;
			}
			try
			{
				List<T> list = converter.Invoke(setting.Key);
				PlayerData.Delete(setting.Key);
				if (list != null)
				{
					setting.Set(list);
					_convertLog.Add("success: " + setting.Key);
				}
			}
			catch (Exception ex)
			{
				_conversionErrorsCount++;
				_convertLog.Add("fail: " + setting.Key + "\n" + ex.Message);
			}
		}

		/// <summary>
		/// Converts old "type|subID" strings into StoredTransactionData. The load and delete happen
		/// before the try, so an exception there is not counted in the conversion log.
		/// </summary>
		private static void ConvertTransactionSubIDs()
		{
			if (!PlayerData.Contains(TransactionSubIDs.Key) || TransactionSubIDs.Exists())
			{
				return;
			}
			List<string> list = PlayerData.LoadList<string>(TransactionSubIDs.Key);
			PlayerData.Delete(TransactionSubIDs.Key);
			if (list == null)
			{
				return;
			}
			try
			{
				List<StoredTransactionData> list2 = new List<StoredTransactionData>();
				for (int i = 0; i < list.Count; i++)
				{
					if (string.IsNullOrEmpty(list[i]))
					{
						continue;
					}
					string[] array = list[i].Split('|');
					if (array.Length < 2)
					{
						continue;
					}
					Store.ProductType productType = EnumHelper.FromString<Store.ProductType>(array[0]);
					// An entry is kept only when its first field parses to a non-default
					// ProductType and its second field is a positive integer. A second field of
					// "0" or "abc" drops the entry, and any fields after the second are ignored.
					if (productType != default(Store.ProductType) && int.TryParse(array[1], out var result) && result > 0)
					{
						list2.Add(new StoredTransactionData
						{
							ProductType = productType,
							SubID = result
						});
					}
				}
				TransactionSubIDs.Set(list2);
				_convertLog.Add("success: " + TransactionSubIDs.Key);
			}
			catch (Exception ex)
			{
				_conversionErrorsCount++;
				_convertLog.Add("fail: " + TransactionSubIDs.Key + "\n" + ex.Message);
			}
		}

		/// <summary>
		/// Converts string-keyed badge counts into CollectionsType keys. Names that parse to
		/// Unknown are dropped, and two names that parse to the same type leave the later value.
		/// </summary>
		private static void ConvertCollectionBadges()
		{
			if (!PlayerData.Contains(CollectionBadges.Key) || CollectionBadges.Exists())
			{
				return;
			}
			try
			{
				Dictionary<string, int> dictionary = PlayerData.LoadDictionary<string, int>(CollectionBadges.Key);
				PlayerData.Delete(CollectionBadges.Key);
				if (dictionary == null)
				{
					return;
				}
				Dictionary<CollectionsType, int> badges = new Dictionary<CollectionsType, int>();
				// Each() is iterated, not the dictionary itself.
				foreach (KeyValuePair<string, int> item in dictionary.Each())
				{
					CollectionsType collectionsType = EnumHelper.FromString<CollectionsType>(item.Key);
					if (collectionsType != CollectionsType.Unknown)
					{
						badges[collectionsType] = item.Value;
					}
				}
				CollectionBadges.Set(badges);
				_convertLog.Add("success: " + CollectionBadges.Key);
			}
			catch (Exception ex)
			{
				_conversionErrorsCount++;
				_convertLog.Add("fail: " + CollectionBadges.Key + "\n" + ex.Message);
			}
		}

		/// <summary>
		/// Clears every stored setting except the device, hero-creation, server and region identity
		/// ones, so a new hero starts with fresh data on the same device and server.
		/// ScheduledNotifications is not in the kept set, so the notifications are rescheduled
		/// afterwards.
		/// </summary>
		public static void ClearHeroSpecificData()
		{
			StoredSettings.Default.ClearExcept(new HashSet<Setting>
			{
				DeviceToken,
				HeroCreated,
				LastHeroID,
				UnwantedDeviceToken,
				StoredServerType,
				Region,
				FakeDeviceID
			});
			NotificationManager.ScheduleAllNotifications();
		}

		public static void ModifySessionTime(float time)
		{
			// Clamped at zero: with 5 seconds stored, a change of -8 gives 0, not -3.
			_sessionTime = Mathf.Max(0f, _sessionTime + time);
		}

		public static float GetSessionTime()
		{
			return _sessionTime;
		}

		public static void SaveSessionTime()
		{
			// Only sets the value; SaveToFile calls this before flushing the stores so it reaches
			// disk.
			_lastSessionTime.Set(_sessionTime);
		}
	}
}
