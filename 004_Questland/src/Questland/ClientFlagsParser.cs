/*
 * Reads a dictionary of client flag values and copies each recognised key into the shared static
 * GameMaster.Flags object, plus a few other global settings such as texture loading and the
 * Firebase analytics limits. ParseData walks the keys in a fixed order. Helper methods handle the
 * formats that are not plain scalars: per-platform pairs, semicolon lists, three-number unload
 * frequencies, enum sets, glyph ranges and JSON app review settings. NotifyFinished then acts on
 * whatever ParseData left in the flags: it logs them, raises ClientFlagsUpdated, applies the
 * optimized UI setting, resolves the forced web request API and makes the bug reporter recheck its
 * flags.
 */
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Questland;
using Newtonsoft.Json;
using Tornelia.Stone.Resources;

namespace Questland
{
	/// <summary>
	/// Parses into global state, not into the NullData storage it is handed, so the storage
	/// argument of ParseData is never read or written.
	/// </summary>
	public class ClientFlagsParser : Parser<NullRevertible, NullData>
	{
		/// <summary>
		/// Reads two keys built from one tag, for example "show_download_popup" becomes
		/// "show_download_popup_android" and "show_download_popup_ios". Each platform is set only
		/// when its own key parses, so a missing suffix leaves that platform's current value alone.
		/// </summary>
		private static void TryParsePlatformFlag<T>(string tag, Dictionary<string, object> data, ClientFlags.PlatformFlag<T> flag)
		{
			// One local is reused for both reads; it is only passed to Set after a successful
			// parse, so a stale Android value never reaches the iOS slot.
			T value = default(T);
			if (TryParseType<T>(tag + "_android", data, ref value))
			{
				flag.Set(value, Platform.Android);
			}
			if (TryParseType<T>(tag + "_ios", data, ref value))
			{
				flag.Set(value, Platform.iOS);
			}
		}

		/// <summary>
		/// Each call passes a GameMaster.Flags field by ref, and the if-guarded calls show that
		/// TryParseType reports whether the key parsed. The key strings are what the data must
		/// contain, and many differ from their field names (for example "UseNetworkDiagnostics_v2"
		/// feeds UseNetworkDiagnostics), so renaming a field does not change which key it reads.
		/// The generic type argument fixes how each key's value must be typed.
		/// </summary>
		protected override void ParseData(Dictionary<string, object> data, NullData storage)
		{
			TryParseType<bool>("IsWaitingForClean", data, ref GameMaster.Flags.IsWaitingForClean);
			TryParseType<int>("MaxResourceCleanWaitTime", data, ref GameMaster.Flags.MaxResourceCleanWaitTime);
			TryParsePlatformFlag<bool>("show_download_popup", data, GameMaster.Flags.ShowDownloadPopup);
			TryParseType<bool>("UseNetworkDiagnostics_v2", data, ref GameMaster.Flags.UseNetworkDiagnostics);
			TryParseType<bool>("SendNetworkDiagnostics", data, ref GameMaster.Flags.SendNetworkDiagnostics);
			TryParseType<int>("MaxErrorsPerSession", data, ref GameMaster.Flags.MaxErrorsPerSession);
			TryParseType<bool>("refresh_transaction", data, ref GameMaster.Flags.RefreshTransaction);
			TryParseType<bool>("IsUsingDifferenceOfServerTimestamp", data, ref GameMaster.Flags.IsUsingDifferenceOfServerTimestamp);
			TryParseType<string>("ForcedWebRequestsApi", data, ref GameMaster.Flags.ForcedWebRequestsApi);
			// This key writes to the ErrorLogger static field rather than to GameMaster.Flags.
			TryParseType<int>("logs_count_to_store", data, ref ErrorLogger.LogsCountToStoreLocaly);
			TryParseType<int>("AssetsDownloadingMaxParallelJobs", data, ref GameMaster.Flags.AssetsDownloadingMaxParallelJobs);
			TryParseType<int>("AssetsDownloadingMemoryBudget", data, ref GameMaster.Flags.AssetsDownloadingMemoryBudget);
			TryParseType<bool>("IsUsingPoolingSystem", data, ref GameMaster.Flags.IsUsingPoolingSystem);
			TryParseType<string>("PopupsToWarmUp", data, ref GameMaster.Flags.PopupsToWarmUp);
			TryParseType<string>("GameScreensToWarmUp", data, ref GameMaster.Flags.GameScreensToWarmUp);
			TryParseType<int>("chat_max_input", data, ref GameMaster.Flags.ChatMaxInput);
			TryParseType<bool>("IsNotDeactivatedPopupInterfaceEnabled", data, ref GameMaster.Flags.IsNotDeactivatedPopupInterfaceEnabled);
			TryParseType<int>("chat_max_messages_on_startup", data, ref GameMaster.Flags.ChatMaxMessagesOnStartup);
			TryParseType<bool>("clear_popups_android", data, ref GameMaster.Flags.ClearPopupsAndroid);
			TryParseType<bool>("clear_popups_ios", data, ref GameMaster.Flags.ClearPopupsiOS);
			TryParseType<bool>("region_switching_enabled", data, ref GameMaster.Flags.RegionSwitchingEnabled);
			TryParseType<double>("SecondsBetweenTierRankingsReload", data, ref GameMaster.Flags.SecondsBetweenTierRankingsReload);
			TryParseType<int>("SecondsBetweenGuildMemberStatisticsRefresh", data, ref GameMaster.Flags.SecondsBetweenGuildMemberStatisticsRefresh);
			TryParseType<int>("SecondsBetweenGuildBossRefresh", data, ref GameMaster.Flags.SecondsBetweenGuildBossRefresh);
			TryParseType<double>("MinSecondsOfVideoToWatch", data, ref GameMaster.Flags.MinSecondsOfVideoToWatch);
			TryParseType<bool>("clear_resources_android", data, ref GameMaster.Flags.ClearResources_Android);
			TryParseType<bool>("clear_resources_ios", data, ref GameMaster.Flags.ClearResources_iOS);
			TryParseType<string>("LegalPackageInstallers", data, ref GameMaster.Flags.LegalPackageInstallers);
			TryParseType<bool>("IsStoreLoggerEnabled", data, ref GameMaster.Flags.IsStoreLoggerEnabled);
			TryParseType<bool>("IsAdsLoggerEnabled", data, ref GameMaster.Flags.IsAdsLoggerEnabled);
			TryParseType<bool>("IsVideoHackEnabled", data, ref GameMaster.Flags.IsVideoHackEnabled);
			TryParseType<bool>("NotEnoughResourcesPopupEnabled", data, ref GameMaster.Flags.NotEnoughResourcesPopupEnabled);
			TryParseType<bool>("ServerTimestampSync", data, ref GameMaster.Flags.ServerTimestampSync);
			TryParseType<double>("ServerTimestampSmoothingRate", data, ref GameMaster.Flags.ServerTimestampSmoothingRate);
			TryParseType<bool>("check_neg_timediff", data, ref GameMaster.Flags.CheckForNegativeTimeDifference);
			TryParseType<bool>("reload_after_wakeup", data, ref GameMaster.Flags.ReloadAppAfterWakeup);
			TryParseType<bool>("send_purchase_info_instantly", data, ref GameMaster.Flags.SendPurchaseInfoInstantly);
			TryParseType<bool>("ShowGuildHouseBadge", data, ref GameMaster.Flags.ShowGuildHouseBadge);
			TryParseType<bool>("IsGameCenterRemindPopupEnabled", data, ref GameMaster.Flags.IsGameCenterRemindPopupEnabled);
			TryParseType<bool>("show_location_locked_popup", data, ref GameMaster.Flags.ShowLocationLockedPopup);
			TryParseType<bool>("AreEventMultipliersOnHeroProfileEnabled", data, ref GameMaster.Flags.AreEventMultipliersOnHeroProfileEnabled);
			TryParseType<bool>("IsUsingNewBattleEventMultiplierCalculationV2", data, ref GameMaster.Flags.IsUsingNewBattleEventMultiplierCalculationV2);
			TryParseType<bool>("skip_passive_effects_clearing", data, ref GameMaster.Flags.SkipPassiveEffectsClearing);
			// Each platform and HD/SD pair has its own key and its own set. ParseEnumsFromString
			// replaces a set's contents only when its key holds a non-empty string.
			ParseEnumsFromString<SceneSwitcher.GameplayScreen>("preserve_screens_android", data, GameMaster.Flags.KeepScreens_Android_HD);
			ParseEnumsFromString<SceneSwitcher.GameplayScreen>("preserve_screens_android_sd", data, GameMaster.Flags.KeepScreens_Android_SD);
			ParseEnumsFromString<PopupType>("preserve_popups_android", data, GameMaster.Flags.KeepPopups_Android_HD);
			ParseEnumsFromString<PopupType>("preserve_popups_android_sd", data, GameMaster.Flags.KeepPopups_Android_SD);
			ParseEnumsFromString<SceneSwitcher.GameplayScreen>("preserve_screens_ios", data, GameMaster.Flags.KeepScreens_iOS_HD);
			ParseEnumsFromString<SceneSwitcher.GameplayScreen>("preserve_screens_ios_sd", data, GameMaster.Flags.KeepScreens_iOS_SD);
			ParseEnumsFromString<PopupType>("preserve_popups_ios", data, GameMaster.Flags.KeepPopups_iOS_HD);
			ParseEnumsFromString<PopupType>("preserve_popups_ios_sd", data, GameMaster.Flags.KeepPopups_iOS_SD);

			// A local is parsed first, and ResourcesManager is assigned only when the key parsed,
			// so an absent key leaves the current texture loading setting unchanged.
			bool textureLoading = false;
			if (TryParseType<bool>("texture_loading", data, ref textureLoading)) {
				ResourcesManager.TextureLoadingEnabled = textureLoading;
			}

			TryParseType<bool>("use_weak_sprite_cache", data, ref GameMaster.Flags.UseWeakSpriteCache);
			TryParseType<bool>("use_weak_avatar_cache", data, ref GameMaster.Flags.UseWeakAvatarCache);
			TryParseType<bool>("use_weak_guildbanner_cache", data, ref GameMaster.Flags.UseWeakGuildBannerCache);
			TryParseType<bool>("cache_new_items_count", data, ref GameMaster.Flags.CacheNewItemsCount);
			// Both platforms use the same three-number format. A malformed value keeps the
			// existing array rather than partly overwriting it.
			ParseUnloadFrequency("unload_frequency_ios", data, ref GameMaster.Flags.UnloadFrequencyIos);
			ParseUnloadFrequency("unload_frequency_android", data, ref GameMaster.Flags.UnloadFrequencyAndroid);
			TryParseType<bool>("clear_hero_panel_items", data, ref GameMaster.Flags.ClearHeroPanelItems);
			TryParseType<bool>("add_random_param_to_url", data, ref GameMaster.Flags.AddRandomParamToUrl);
			TryParseType<bool>("use_worker_on_static_data_mismatch", data, ref GameMaster.Flags.UseWorkerOnStaticDataMismatch);
			TryParseType<bool>("use_optimized_ui", data, ref GameMaster.Flags.UseOptimizedUI);
			TryParseType<bool>("use_guild_banner_cache", data, ref GameMaster.Flags.UseGuildBannerCache);
			TryParseType<bool>("use_new_guild_ranking_panel_v2", data, ref GameMaster.Flags.UseNewGuildRankingPanel);
			TryParseType<bool>("event_boss_battle_camera_animation_enabled", data, ref GameMaster.Flags.EventBossCameraAnimationEnabled);
			TryParseType<bool>("static_data_crc_cache", data, ref GameMaster.Flags.StaticDataCrcCache);
			TryParseType<int>("clean_old_files", data, ref GameMaster.Flags.CleanOldFiles);
			TryParseType<int>("payment_products_refresh_minutes", data, ref GameMaster.Flags.PaymentProductsRefreshMinutes);
			TryParseType<int>("subscription_graphic_id", data, ref GameMaster.Flags.SubscriptionGraphicID);
			TryParseType<bool>("hall_of_fame_guilds_ranking_enabled_v2", data, ref GameMaster.Flags.HallOfFameGuildsRankingEnabled);
			TryParseType<bool>("IsCheckingForTimeWhileWatchingVideoAds", data, ref GameMaster.Flags.IsCheckingForTimeWhileWatchingVideoAds);
			TryParseType<bool>("IsBoostBadgeEnabled", data, ref GameMaster.Flags.IsBoostBadgeEnabled);
			TryParseType<bool>("IsBoostingByPartsEnabled_v2", data, ref GameMaster.Flags.IsBoostingByPartsEnabled);
			TryParseType<bool>("IsMergingToBoostedItemsEnabled_v2", data, ref GameMaster.Flags.IsMergingToBoostedItemsEnabled);
			TryParseType<bool>("NewRewardSystemWithIDs_v2", data, ref GameMaster.Flags.NewRewardSystemWithIDs);
			TryParseType<bool>("IsUsingNewPartsUI_v2", data, ref GameMaster.Flags.IsUsingNewPartsUI);
			TryParseType<bool>("IsUsingNewBattleEventMultiplierCalculation", data, ref GameMaster.Flags.IsUsingNewBattleEventMultiplierCalculation);
			TryParseType<bool>("use_new_premium_shops_thresholds_v3", data, ref GameMaster.Flags.UseNewPremiumShopThresholds);

			// Unlike most keys here, an absent or empty value resets the ignored glyph list to
			// empty instead of keeping the previous one.
			ParseIgnoreMissingGlyphs(data);

			// Convert.ToString on each string piece returns it unchanged, so this only splits the
			// value on ';' into the country array.
			ParseToArray<string>("suggested_guild_countries", data, ref GameMaster.Flags.SuggestedGuildCountries, Convert.ToString, ';');

			// The raw integer is cast straight to PrivacyPolicyCheckType. C# allows any int in
			// that cast, so a number with no named member is stored as is.
			int type = 0;
			if (TryParseType<int>("privacy_policy_check", data, ref type)) {
				GameMaster.Flags.PrivacyPolicyCheck = (PrivacyPolicyCheckType) type;
			}

			ParseAppReviewConfigs(data);

			// The delay is parsed as float while the other timing keys above use int or double.
			// The flag field's type must match the generic argument.
			TryParseType<float>("chest_buttons_enable_delay", data, ref GameMaster.Flags.ChestButtonEnableDelay);
			TryParseType<bool>("loop_grid_line_spacing", data, ref GameMaster.Flags.LoopGridLineSpacing);
			TryParseType<bool>("show_featured_gear_placeholders", data, ref GameMaster.Flags.ShowFeaturedGearPlaceholders);
			TryParseType<bool>("guild_dismiss_master_button_enabled", data, ref GameMaster.Flags.GuildDismissMasterButtonEnabled);
			TryParseType<bool>("item_details_split_to_parts_container_enabled", data, ref GameMaster.Flags.ItemDetailsSplitToPartsContainerEnabled);
			TryParseType<bool>("chest_trans_into_parts_v2", data, ref GameMaster.Flags.ShowChestTransformIntoPartsCheckbox);

			TryParseType<bool>("chest_trans_into_parts_default", data, ref GameMaster.Flags.ChestTransformIntoPartsCheckboxDefaultValue);
			TryParseType<bool>("chest_ask_to_open_paid_after_free", data, ref GameMaster.Flags.AskIfOpenPaidChestAfterFreeOne);

			TryParseType<bool>("chest_keys_currency", data, ref GameMaster.Flags.ChestKeyCurrency);
			TryParseType<bool>("guild_board", data, ref GameMaster.Flags.GuildBoard);
			TryParseType<bool>("send_gift_button_in_private_messages", data, ref GameMaster.Flags.SendGiftButtonInPrivateMessages);
			TryParseType<bool>("chat_delete_private_contacts_enabled", data, ref GameMaster.Flags.ChatDeletePrivateContactsEnabled);
			TryParseType<int>("battle_missing_enemy_default_id", data, ref GameMaster.Flags.MissingEnemyDefaultId);
			TryParseType<bool>("show_online_guild_members", data, ref GameMaster.Flags.ShowOnlineGuildMembers);
			TryParseType<bool>("battle_event_milestones_enabled", data, ref GameMaster.Flags.BattleEventMilestonesEnabled);
			TryParseType<bool>("IsHapticEngineEnabledOnButtons", data, ref GameMaster.Flags.IsHapticEngineEnabledOnButtons);
			TryParseType<bool>("over_limit_inventory", data, ref GameMaster.Flags.OverLimitInventory);
			TryParseType<bool>("IsUsingNewRateApp", data, ref GameMaster.Flags.IsUsingNewRateApp);
			TryParseType<bool>("IsNewRatePopupHaveEnabledXButton", data, ref GameMaster.Flags.IsNewRatePopupHaveEnabledXButton);
			TryParseType<bool>("guild_shop", data, ref GameMaster.Flags.GuildShop);
			TryParseType<bool>("use_generated_battle_event_top_bar", data, ref GameMaster.Flags.UseGeneratedBattleEventTopPanel);
			TryParseType<bool>("guild_shop_unlimited", data, ref GameMaster.Flags.GuildShopUnlimitedTab);
			TryParseType<bool>("initialize_badge_data", data, ref GameMaster.Flags.InitializeBadgeData);
			TryParseType<bool>("show_messages_deleted_popup", data, ref GameMaster.Flags.ShowMessagesDeletedPopup);
			TryParseType<bool>("use_firebase_token", data, ref GameMaster.Flags.UseFirebaseToken);
			TryParseType<bool>("challenge_craft_tutorial_enabled", data, ref GameMaster.Flags.ChallengeCraftTutorialEnabled);
			TryParseType<int>("seconds_between_update_hero_animation", data, ref GameMaster.Flags.SecondsBetweenUpdateHeroAnimation);
			TryParseType<bool>("world_guild_flags", data, ref GameMaster.Flags.WorldPanelGuildRankingWinnerFlags);
			TryParseType<bool>("collection_up_x10", data, ref GameMaster.Flags.CollectionUpgradeX10);
			TryParseType<bool>("use_new_extract", data, ref GameMaster.Flags.UseNewExctrat);
			TryParseType<bool>("show_boost_arrow_for_any_items", data, ref GameMaster.Flags.ShowBoostArrowForAnyItems);
			TryParseType<bool>("show_my_guild_ranking_position", data, ref GameMaster.Flags.ShowMyGuildRankingPosition);
			TryParseType<bool>("guild_shop_badge", data, ref GameMaster.Flags.ShowGuildShopBadge);
			TryParseType<bool>("use_firebase_analytics", data, ref GameMaster.Flags.UseFirebaseAnalytics);
			TryParseType<bool>("show_guild_shortcuts", data, ref GameMaster.Flags.ShowGuildShortcuts);
			TryParseType<bool>("hero_reversed_slots", data, ref GameMaster.Flags.HeroReversedSlots);
			TryParseType<bool>("guild_notificatinos", data, ref GameMaster.Flags.GuildNotifications);
			TryParseType<bool>("GuildShopV2", data, ref GameMaster.Flags.GuildShopV2);
			TryParseType<bool>("ItemDetailsPart", data, ref GameMaster.Flags.ItemDetailsPart);
			TryParseType<bool>("use_achievements_android_v3", data, ref GameMaster.Flags.UseAchievementsAndroid);
			TryParseType<bool>("use_achievements_ios_v2", data, ref GameMaster.Flags.UseAchievementsIos);
			TryParseType<bool>("quest_required_item", data, ref GameMaster.Flags.QuestRequiredItemIcon);
			TryParseType<bool>("orb_enhance_value", data, ref GameMaster.Flags.OrbEnhanceValue);
			TryParseType<bool>("earn_gems_badge", data, ref GameMaster.Flags.EarnGemsBadge);
			TryParseType<bool>("quest_events", data, ref GameMaster.Flags.QuestEvents);
			TryParseType<bool>("quest_required_item_v2", data, ref GameMaster.Flags.QuestRequiredItemIconV2);
			TryParseType<bool>("event_chest_check", data, ref GameMaster.Flags.EventChestCheck);
			TryParseType<bool>("force_clear_screens_on_reload", data, ref GameMaster.Flags.ForceClearScreensOnReload);
			TryParseType<bool>("qe_required_item_icon", data, ref GameMaster.Flags.QuestEventRequiredItemIcon);
			TryParseType<double>("seconds_between_quest_ranking_reload", data, ref GameMaster.Flags.SecondsBetweenQuestEventRankingsReload);
			TryParseType<float>("quest_event_min_seconds_till_end_new_badge", data, ref GameMaster.Flags.QuestEventMinSecondsTillEndNewBadge);
			TryParseType<bool>("drop_rates_v2", data, ref GameMaster.Flags.DropRates);
			TryParseType<bool>("guild_banners", data, ref GameMaster.Flags.GuildBanners);
			TryParseType<bool>("qe_requirement_icon_v2", data, ref GameMaster.Flags.QuestEventRequirementIcon);
			TryParseType<bool>("battle_event_notifications", data, ref GameMaster.Flags.BattleEventNotifications);
			TryParseType<bool>("battle_event_show_skip", data, ref GameMaster.Flags.BattleEventShowSkip);
			TryParseType<bool>("battle_event_show_next_stage", data, ref GameMaster.Flags.BattleEventShowNextStage);
			TryParseType<bool>("flash_rotator", data, ref GameMaster.Flags.FlashRotator);
			TryParseType<bool>("flash_rotator_world_swipe", data, ref GameMaster.Flags.FlashRotatorWorldSwipe);
			TryParseType<bool>("levelup_upgradegear", data, ref GameMaster.Flags.LevelUpPopupUpgradeGearButton);
			TryParseType<bool>("use_name_generator", data, ref GameMaster.Flags.UseNameGenerator);
			TryParseType<bool>("enable_bug_reporter", data, ref GameMaster.Flags.EnableBugReporter);
			TryParseType<bool>("disable_bug_reporter", data, ref GameMaster.Flags.DisableBugReporter);

			// When the key parses, the value is written both to the stored flag and to the live
			// analytics singleton, so the running instance picks up the new limit without
			// rereading the flags.
			int maxEventPerSecond = 0;
			if (TryParseType<int>("firebase_max_event_per_second", data, ref maxEventPerSecond)) {
				GameMaster.Flags.FirebaseAnalyticsMaxEventsPerSecond = maxEventPerSecond;
				QLFirebaseAnalytics.Instance.MaxEventsPerSecond = maxEventPerSecond;
			}

			// Same pattern as the events-per-second limit: the stored flag and the live singleton
			// are updated together, and only when the key parsed.
			int eventsQueueLength = 0;
			if (TryParseType<int>("firebase_events_queue_length", data, ref eventsQueueLength)) {
				GameMaster.Flags.FirebaseAnalyticsMaxEventsQueueLength = eventsQueueLength;
				QLFirebaseAnalytics.Instance.MaxEventsQueueLength = eventsQueueLength;
			}
		}

		/// <summary>
		/// Fills GameMaster.Flags.IgnoreMissingFontGlyphs from a semicolon list where each entry is
		/// either one glyph number or a "from-to" range. For example, "65;100-200;" gives a single
		/// glyph (65, -1, -1) and a range (-1, 100, 200). The unused side of each MissingGlyphInfo
		/// is filled with -1.
		/// </summary>
		private void ParseIgnoreMissingGlyphs(Dictionary<string, object> data)
		{
			string ignoreMissingGlyphsString = null;
			// The return value is ignored; a missing key leaves the local null, which the empty
			// check below treats like an empty string.
			TryParseType<string>("ignore_missing_font_glyphs_v2", data, ref ignoreMissingGlyphsString);

			if (string.IsNullOrEmpty(ignoreMissingGlyphsString)) {
				GameMaster.Flags.IgnoreMissingFontGlyphs = new MissingGlyphInfo[]{};
				return;
			}

			int glyphId;
			int glyphIdFrom;
			int glyphIdTo;

			// The trailing ';' is trimmed so that "65;" does not yield a final empty entry. Empty
			// entries from ";;" are still possible and fall through to the skips below.
			var ignoreMissingGlyphsArray = ignoreMissingGlyphsString.TrimEnd(';').Split(';').ToArray();

			string[] glyphsSplittedInRange;
			var ignoreMissingGlyphs = new List<MissingGlyphInfo>();

			try {
				for (int i = 0; i < ignoreMissingGlyphsArray.Length; i++) {
					// Anything int.TryParse accepts is a single glyph, including a leading minus,
					// so "-5" is stored as glyph -5 rather than read as a range.
					if (int.TryParse(ignoreMissingGlyphsArray[i], out glyphId)) {
						ignoreMissingGlyphs.Add(new MissingGlyphInfo(glyphId, -1, -1));
					} else {
						// Entries that are not plain integers are tried as ranges. "1-2-3" splits
						// into three parts and only the first two are used, giving the range 1 to
						// 2.
						glyphsSplittedInRange = ignoreMissingGlyphsArray[i].Split('-').ToArray();

						// An entry with no '-' such as "abc", or an empty entry, gives fewer than
						// two parts and is dropped without a log.
						if (glyphsSplittedInRange.Length < 2) {
							continue;
						}

						if (!int.TryParse(glyphsSplittedInRange[0], out glyphIdFrom) ||
							!int.TryParse(glyphsSplittedInRange[1], out glyphIdTo)) {
							continue;
						}

						// Ranges must be strictly increasing: "200-100" and "50-50" are both
						// skipped.
						if (glyphIdFrom >= glyphIdTo) {
							continue;
						}

						ignoreMissingGlyphs.Add(new MissingGlyphInfo(-1, glyphIdFrom, glyphIdTo));
					}
				}
			} catch (Exception e) {
				GLog.Info(e.Message);
			}

			// Whatever entries were collected are assigned, even if the loop stopped on an
			// exception.
			GameMaster.Flags.IgnoreMissingFontGlyphs = ignoreMissingGlyphs.ToArray();
		}

		/// <summary>
		/// Splits a delimited string and converts each piece. For example, "a;b;" with ';' gives
		/// ["a", "b"]. When the key is missing or empty, the target keeps its current value and
		/// only a log line is written.
		/// </summary>
		private void ParseToArray<T>(string tag, Dictionary<string, object> data, ref T[] targetField, Converter<string, T> converter, char delimeter = ';') {
			string rawList = string.Empty;
			if (!TryParseType(tag, data, ref rawList) || rawList == string.Empty) {
				GLog.Info($"Using defaults for {tag}.");
				return;
			}
			var split = rawList.TrimEnd(delimeter).Split(delimeter).ToArray();
			try {
				// Array.ConvertAll builds a new array before the assignment. If the converter
				// throws on any piece, targetField is left exactly as it was.
				targetField = Array.ConvertAll(split, converter);
			} catch (Exception e) {
				GLog.Info(e.Message);
			}
		}

		/// <summary>
		/// Expects exactly three integers, as in "10;20;30" or "10;20;30;". Any other count, or any
		/// piece that int.Parse rejects, is logged and the target keeps its current array.
		/// </summary>
		private void ParseUnloadFrequency(string tag, Dictionary<string, object> data, ref int[] targetField) {
			// The first error message names only the tag. It is replaced once rawList is known, so
			// later failures also log the offending value.
			Action<string> onError = (s) => GLog.Info("Could not parse '" + tag + "': " + s);

			string rawList = string.Empty;
			if (!TryParseType(tag, data, ref rawList) || rawList == string.Empty) {
				onError("Using defaults.");
				return;
			}
			onError = (s) => GLog.Info("Could not parse '" + tag + "' with value '" + rawList + "': " + s);
			var split = rawList.TrimEnd(';').Split(';').ToList();
			// "10;20" gives two parts and "10;20;30;40" gives four; both are rejected here before
			// any parsing.
			if (split.Count != 3) {
				onError("raw list does not contains 3 elements. Using defaults.");
				return;
			}
			try {
				// int.Parse throws on a piece like "x". The catch below logs it, and the
				// assignment to targetField is never reached.
				int[] freqs = split.Select(int.Parse).ToArray();
				if (freqs.Length != 3) {
					onError("converted list does not contains 3 elements. Using defaults.");
					return;
				}
				targetField = freqs;
				var message = freqs.Aggregate(string.Empty, (acc, x) => x + ", " + acc);
				GLog.Info("Parsed frequencies for '" + tag + "': {" + message + "}");
			} catch (Exception e) {
				onError(e.Message);
			}
		}

		/// <summary>
		/// Rebuilds an enum set from a semicolon list. A null set, a missing key or an empty string
		/// returns early and leaves the set untouched. Otherwise the set is cleared first, so a
		/// present value always replaces the old contents, and if no entry is valid the set ends up
		/// empty.
		/// </summary>
		private static void ParseEnumsFromString<T>(string key, Dictionary<string, object> data, HashSet<T> values) where T : struct,IConvertible {
			string strings = null;
			if (values == null || !TryParseType(key, data, ref strings) || string.IsNullOrEmpty(strings)) {
				return;
			}

			values.Clear();
			var split = strings.Split(';');
			for (int i = 0; i < split.Length; i++) {
				var item = split[i];
				// Empty pieces come from doubled or trailing ';'. Whitespace-only pieces are
				// caught by the length check after Trim.
				if (string.IsNullOrEmpty(item)) {
					continue;
				}
				item = item.Trim();
				if (item.Length == 0) {
					continue;
				}
				try {
					T value = EnumHelper.FromString<T>(item);
					// The enum's zero value is rejected with a warning, so an entry that resolves
					// to default(T) is never added to the set.
					if (value.Equals(default(T))) {
						GLog.Warning("client flag enum has default value: " + item);
					} else {
						values.Add(value);
					}
				} catch {
					GLog.Warning("unable to parse client flag enum: " + item);
				}
			}
		}

		/// <summary>
		/// Logs the choice and stores it in GameplaySettings.ForcedWebRequestApi. NotifyFinished
		/// calls this on every path, so that setting is always overwritten, with None when no valid
		/// API is named.
		/// </summary>
		private static void SelectForced(QuestlandWebRequestApi selectedApi) {
			GLog.Info("Forcing WebRequestsApi by client flag to: " + selectedApi);
			GameplaySettings.ForcedWebRequestApi.Set(selectedApi);
		}

		public override void NotifyFinished()
		{
			// Runs after parsing: it logs the flags, raises ClientFlagsUpdated, and only then
			// applies the UI setting and forced API below. The event is therefore raised before
			// those two settings are updated in this method.
			Log.Message(MessageType.Debug, GameMaster.Flags.ToSring());
			GameMaster.Events.Rise(GameEventType.ClientFlagsUpdated);

			UIPerformanceSettings.Enabled = GameMaster.Flags.UseOptimizedUI;
			if (String.IsNullOrEmpty(GameMaster.Flags.ForcedWebRequestsApi)) {
				SelectForced(QuestlandWebRequestApi.None);
			} else {
				// The flag itself is overwritten with its lower-case form, so the match is
				// case-insensitive: "BestHTTP" becomes "besthttp" and selects BestHTTP. Later
				// readers of the flag also see the lower-case text.
				GameMaster.Flags.ForcedWebRequestsApi = GameMaster.Flags.ForcedWebRequestsApi.ToLower();
				switch (GameMaster.Flags.ForcedWebRequestsApi) {
					case "dotnet":
						SelectForced(QuestlandWebRequestApi.DotNet);
						break;
					case "unity":
						SelectForced(QuestlandWebRequestApi.Unity);
						break;
					case "besthttp":
						SelectForced(QuestlandWebRequestApi.BestHTTP);
						break;
					// An unknown name such as "curl" still forces None and logs a warning. A null
					// or empty flag reaches None through the branch above without a warning.
					default: {
							SelectForced(QuestlandWebRequestApi.None);
							GLog.Warning("Could not parse client flag 'ForcedWebRequestsApi': " + GameMaster.Flags.ForcedWebRequestsApi);
							break;
					}
				}
			}

			BugReporterController.Instance.CheckClientFlags();
		}

		/// <summary>
		/// Reads a JSON string from "NewAppReviewConfigurations" and hands the deserialized
		/// AppReviewConfigs to GameMaster.World.AppReview. A missing or empty value is skipped. If
		/// the JSON deserializes to null (for example the literal "null"), nothing is set.
		/// Malformed JSON throws from JsonConvert; that exception is caught and logged as a
		/// warning, and the existing configs are left unchanged.
		/// </summary>
		private void ParseAppReviewConfigs(Dictionary<string, object> data)
		{
			try {
				string appReviewConfigs = null;
				TryParseType("NewAppReviewConfigurations", data, ref appReviewConfigs);

				if (!TryParseType("NewAppReviewConfigurations", data, ref appReviewConfigs) || string.IsNullOrEmpty(appReviewConfigs)) {
					GLog.Info("Skipping new app review configuration, it's null or empty");
					return;
				}

				var configs = JsonConvert.DeserializeObject<AppReviewConfigs>(appReviewConfigs);

				if (configs != null) {
					GLog.Info("Not Skipping new app review configuration, setting new config");
					GameMaster.World.AppReview.SetConfigs(configs);
				}
			} catch (Exception e) {
				GLog.Warning("Problem with parsing new app review configurations: ", e.ToString());
			}
		}
	}
}
