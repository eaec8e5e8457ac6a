/*
 * Computes the state of the game's UI badges. For each menu area it offers a done flag, a counter,
 * an exclamation predicate and a set of GameEventType values, read on demand from GameMaster world
 * and hero state, from the GameplaySettings stores of what the player has already seen, and from
 * services obtained through Di.Resolve. Composite badges such as city, marketplace and forge
 * combine their part methods with boolean or arithmetic operators and union the part event sets.
 * Several areas let one badge kind suppress another, so a counter returns zero while a done or
 * exclamation mark for the same area is true. Most methods only read state;
 * PremiumShopExclamationMark also saves the premium shop items on first use, and the new gear, orb
 * and scheme counts keep per-frame caches in static fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Linq;
using Tornelia.Stone.Extensions;
using Tornelia.Stone;

namespace Questland
{
	public static class BadgeActions
	{
		/// <summary>
		/// The forge never reports done, so this term contributes nothing to CityDone.
		/// </summary>
		public static bool ForgeDone()
		{
			return false; // forging is not done
		}

		/// <summary>
		/// Always zero, so the forge adds nothing to CityCounter.
		/// </summary>
		public static int ForgeCounter()
		{
			return 0;
		}

		/// <summary>
		/// Shows the extract mark only once the Extract feature is unlocked and GameplaySettings
		/// still holds at least one new extract recipe; before unlock the stored list is not read.
		/// </summary>
		public static bool ForgeExtractExclamation()
		{
			bool exclamation = false;
			if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Extract))
			{
				exclamation = GameplaySettings.NewExtractRecipies.Get().Count > 0;
			}
			return exclamation;
		}

		/// <summary>
		/// Gated by the GearShop unlock, then scans the challenge craft tabs in order and stops at
		/// the first tab CraftExclamationPerTab flags; no tabs gives false.
		/// </summary>
		public static bool ForgeCraftExclamation()
		{
			if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.GearShop))
			{
				var tabs = GameMaster.World.ChallengeCrafts.Tabs.GetAll();
				for (int i = 0; i < tabs.Count; ++i)
				{
					var tabId = tabs[i].ID;
					if (CraftExclamationPerTab(tabId))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Event set for the craft mark alone; ForgeEvents is the wider set for the whole forge.
		/// </summary>
		public static HashSet<GameEventType> GetForgeCraftEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.RefreshForgeBadge,
				GameEventType.NewChallengeCrafts,
			};
		}

		/// <summary>
		/// Extract is checked first and skips the craft tab scan when it is already true.
		/// </summary>
		public static bool ForgeExclamation()
		{
			return ForgeExtractExclamation() || ForgeCraftExclamation();
		}

		public static HashSet<GameEventType> ForgeEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.HeroInventoryChanged,
				GameEventType.NewAchievementQuests,
				GameEventType.RefreshForgeBadge,
				GameEventType.NewMergeRecipes,
				GameEventType.NewExtractRecipes,
				GameEventType.NewChallengeCrafts,
			};
		}

		/// <summary>
		/// A tab the player never visited (no entry in CraftTabsVisitTimes) is flagged when it has
		/// any active craft; a visited tab is flagged only if some active craft started after the
		/// stored visit time. Example: visit time 1000 with crafts starting at 900 and 1200 gives
		/// true because 1200 &gt; 1000, while a craft starting exactly at 1000 does not count. The
		/// whole check is false while Merge is locked.
		/// </summary>
		public static bool CraftExclamationPerTab(int tabID)
		{
			if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Merge) == false)
			{
				return false;
			}

			var recipesList = GameMaster.World.ChallengeCrafts.GetActiveEventCraftsForTab(tabID);
			var tabsVisitTimes = GameplaySettings.CraftTabsVisitTimes.Get();

			if (tabsVisitTimes.ContainsKey(tabID)) {
				var tabVisitTime = tabsVisitTimes[tabID];
				for (int i = 0, c = recipesList.Count; i < c; ++i)
				{
					var recipe = recipesList[i];
			
					if (recipe.Data.StartTimestamp > tabVisitTime)
					{
						return true;
					}
				}
			} else {
				return recipesList.Count > 0;
			}

			return false;
		}

		/// <summary>
		/// Counts one per chest whose timer (bronze, silver, gold) has run out, zero or fewer
		/// seconds left counting as out, then adds usable keys of each colour and universal keys.
		/// Example: bronze and gold timers at 0, silver at 300, two silver keys and one universal
		/// key give 2 + 2 + 1 = 5.
		/// </summary>
		public static int FreeChestsCount()
		{
			var chestsAmount = 0;
			if (Timer.GetSecondsLeft(TimerType.ChestBronze) <= 0)
			{
				chestsAmount++;
			}
			if (Timer.GetSecondsLeft(TimerType.ChestSilver) <= 0)
			{
				chestsAmount++;
			}
			if (Timer.GetSecondsLeft(TimerType.ChestGold) <= 0)
			{
				chestsAmount++;
			}
			var hero = GameMaster.Hero;

			chestsAmount += hero.Gear.GetUsableItemCount(GearItem.ItemEffect.BronzeChestKey);
			chestsAmount += hero.Gear.GetUsableItemCount(GearItem.ItemEffect.SilverChestKey);
			chestsAmount += hero.Gear.GetUsableItemCount(GearItem.ItemEffect.GoldenChestKey);
			chestsAmount += GetUniversalKeysAmount();

			return chestsAmount;
		}

		public static bool ChestsDone()
		{
			return false; //it's always not ready, because chest's badge exclamation mark only should be displayed
		}

		/// <summary>
		/// The chest counter is exactly the free chest count, so it stays nonzero while any timer
		/// is out or any key is held.
		/// </summary>
		public static int ChestsCounter()
		{
			return FreeChestsCount();
		}

		public static HashSet<GameEventType> ChestsEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewAchievementQuests,
				GameEventType.HeroInventoryChanged,
				GameEventType.NewChests
			};
		}

		//vvv Marketplace vvv
		public static bool IsMarketplaceDone()
		{
			// Both the item shop and the barter shop must be done; ShopDone and IsBarterShopDone
			// both return false here, so this is false.
			return ShopDone() && IsBarterShopDone();
		}

		/// <summary>
		/// Sum of the two shop counters, both of which return zero here.
		/// </summary>
		public static int GetMarketplaceCounter()
		{
			return ShopCounter() + GetBarterShopCounter();
		}

		/// <summary>
		/// Union of the item shop and barter shop event sets, so an event listed for either part is
		/// also listed for the marketplace.
		/// </summary>
		public static HashSet<GameEventType> GetMarketplaceEvents()
		{
			var allMarketplaceEvents = new HashSet<GameEventType>();
			allMarketplaceEvents.UnionWith(ShopEvents());
			allMarketplaceEvents.UnionWith(GetBarterShopBadgeRefreshEvents());
			return allMarketplaceEvents;
		}

		public static bool ShouldShowMarketplaceExclamationMark()
		{
			return ShopExclamationMark() || ShouldShowBarterShopExclamationMark();
		}

		/// <summary>
		/// Active only with the UseNewPremiumShopThresholds flag and a loaded premium shop. When
		/// the seen list is empty and items are on sale, it saves the current items through
		/// SavePremiumShopsItems and shows no mark, so the first stock is not flagged. After that a
		/// count difference flags at once; with equal counts it flags any on-sale template ID
		/// absent from the seen list, so a reordering of the same items shows nothing.
		/// </summary>
		public static bool PremiumShopExclamationMark() {
			if (!GameMaster.Flags.UseNewPremiumShopThresholds)
			{
				return false;
			}

			var boughtItemsIds = GameplaySettings.PremiumShopItemsSeen.Get();
			var premiumItemShop = GameMaster.World.Shops.PremiumShop;

			if (premiumItemShop == null) { return false; }

			var shopItems = premiumItemShop.Items;

			if (boughtItemsIds.Count == 0 && shopItems.Count > 0)
			{
				GameplaySettings.SavePremiumShopsItems();
				return false;
			}

			if (boughtItemsIds.Count != shopItems.Count) {
				return true;
			}

			//check if should show exlamation mark
			//consider order of items changed
			var shopItemsIds = new List<long>();
			// Only equal counts reach this loop; membership, not position, is tested, so only a
			// replaced item trips it.
			for (int i = 0; i < shopItems.Count; ++i) {
				shopItemsIds.Add(shopItems[i].TemplateID);
				if (!boughtItemsIds.Contains(shopItemsIds[i])) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// For the bottom menu the premium mark yields to the chests badge and shows only when no
		/// free chest or key is available; ChestsDone returns false, so its term never blocks.
		/// </summary>
		public static bool PremiumShopExclamationMarkBottmMenu()
		{
			return PremiumShopExclamationMark() && !ChestsDone() && FreeChestsCount() == 0;
		}

		public static HashSet<GameEventType> PremiumShopEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewItemsShop,
				GameEventType.HeroInventoryChanged,
				GameEventType.PremiumShopItemsSeen,
				GameEventType.NewAchievementQuests,
				
				// Fixes exclamation badge in main menu.
				GameEventType.HeroInventoryChanged,
				
				// Fixes exclamation badge in bottom menu.
				GameEventType.NewChests
			};
		}

		public static bool ShopDone()
		{
			return false;
		}

		/// <summary>
		/// False when no item shop is loaded or GearShop is locked. Unlike the premium shop, the
		/// comparison is positional: different lengths, or any index where the seen template ID
		/// differs from the current one, flags the shop, so the same items in a new order also show
		/// the mark. Example: seen [5, 7] and now [7, 5] gives true at index 0.
		/// </summary>
		public static bool ShopExclamationMark()
		{
			if (GameMaster.World.Shops.ItemShop == null)
			{
				return false;
			}

			// Exclamation mark loics should be checked only in case shop unlocked
			if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.GearShop))
			{
				var seenItems = GameplaySettings.ItemShopLastSeenItems.Get();
				var itemsIds = GameMaster.World.Shops.ItemShop.Items.Select(x => x.TemplateID).ToList();

				if (seenItems.Count != itemsIds.Count)
				{
					return true;
				}

				// Counts are equal here, so the maximum is the common length and both lists are
				// indexed in range.
				for (int i = 0; i < Mathf.Max(seenItems.Count, itemsIds.Count); ++i)
				{
					if (seenItems[i] != itemsIds[i])
					{
						return true;
					}
				}
			}
			return false;
		}

		public static int ShopCounter()
		{
			return 0;
		}

		public static HashSet<GameEventType> ShopEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.HeroInventoryChanged,
				GameEventType.NewAchievementQuests,
				GameEventType.NewItemsShop,
				GameEventType.RefreshNewItemShopBadge
			};
		}

		/// <summary>
		/// Walks the active barter shops, skipping those FeaturesUnlock says should not be shown,
		/// and stops at the first shop that is new to the player: one with no recorded visit time,
		/// or whose visit time is earlier than the shop's start time. Example: visited at 500 and
		/// started at 600 counts as new; a visit at 600 or later counts as seen.
		/// </summary>
		private static bool AreNewBarterShopItemsAvailable()
		{
			bool newShopAvailable = false;
			var currentBarterShops = GameMaster.World.BarterShops.GetAllActiveShops();
			var tradeShopsVisitTimes = GameplaySettings.TradeShopVisitTimes.Get();
			for (int i = 0; i < currentBarterShops.Count; ++i)
			{
				var barterShop = currentBarterShops[i];

				if (! GameMaster.World.FeaturesUnlock.ShouldShowShop(barterShop.Type))
				{
					continue;
				}

				bool contains = tradeShopsVisitTimes.ContainsKey(barterShop.Type);
				if (contains)
				{
					bool visited = tradeShopsVisitTimes[barterShop.Type] >= barterShop.StartTimeStamp;
					if (!visited)
					{
						newShopAvailable = true;
						break;
					}
				} else
				{
					newShopAvailable = true;
					break;
				}
			} 
			return newShopAvailable;
		}

		/// <summary>
		/// The barter shops are only consulted once TradeShop is unlocked; otherwise false.
		/// </summary>
		public static bool ShouldShowBarterShopExclamationMark()
		{
			bool exclamation = false;
			if (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.TradeShop))
			{
				exclamation = AreNewBarterShopItemsAvailable();
			}
			return exclamation;
		}

		public static HashSet<GameEventType> GetBarterShopBadgeRefreshEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewBarterShops,
				GameEventType.RefreshBarterShopBadge
			};
		}

		public static int GetBarterShopCounter()
		{
			return 0;
		}

		public static bool IsBarterShopDone()
		{
			return false;
		}

		public static bool AlchemyLabDone()
		{
			return false;
		}

		public static int AlchemyLabCounter()
		{
			return 0;
		}

		public static HashSet<GameEventType> AlchemyLabEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewAchievementQuests
			};
		}

		/// <summary>
		/// Zero while the tavern is locked; otherwise spin tokens in the inventory plus free normal
		/// spins from hero stats.
		/// </summary>
		public static int SpinCounter()
		{
			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Tavern))
			{
				return 0;
			}

			return GameMaster.Hero.Gear.GetItemAmount(GearItem.ItemEffect.SpinToken) + GameMaster.Hero.Stats.FreeNormalSpins;
		}

		/// <summary>
		/// The stew is ready when the tavern is unlocked and no EnergyStewTimeFrom timer exists, so
		/// a running timer hides it.
		/// </summary>
		public static bool IsEnergyStewReady()
		{
			return (GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Tavern))
				&& (!Timer.HasTimer(TimerType.EnergyStewTimeFrom)); 
		}

		public static bool TavernDone()
		{
			return IsEnergyStewReady();
		}

		/// <summary>
		/// The counter yields to the done state: while the stew is ready it shows zero, otherwise
		/// the spin count.
		/// </summary>
		public static int TavernCounter()
		{
			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Tavern))
			{
				return 0;
			}

			return (TavernDone())
				? 0
				: SpinCounter();
		}

		public static HashSet<GameEventType> TavernEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.HeroInventoryChanged,
				GameEventType.HeroStatsChanged,
				GameEventType.TavernEnergyStewChanged
			};
		}

		public static bool TempleDone()
		{
			return false;
		}

		public static int TempleCounter()
		{
			return 0;
		}

		public static HashSet<GameEventType> TempleEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.HeroStatsChanged
			};
		}

		/// <summary>
		/// The bank is full for badge purposes once the feature is unlocked, the hero level is at
		/// least NextRequiredUserLevel, and the gold from Equations.GoldToCollect reaches a quarter
		/// of capacity. Example: capacity 1000 needs at least 250 gold; the division is done in
		/// floats, so capacity 10 needs 2.5.
		/// </summary>
		public static bool BankIsFull()
		{
			int cap = GameMaster.World.Bank.Capacity;
			int income = GameMaster.World.Bank.Income;
			bool isBankAvailable = GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Bank) 
				                   && !(GameMaster.Hero.Stats.Level < GameMaster.World.Bank.NextRequiredUserLevel); 
			return isBankAvailable && Equations.GoldToCollect(cap, income) >= (cap / 4f);
		}

		public static int BankCounter()
		{
			return 0;
		}

		public static HashSet<GameEventType> BankEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewBankInfo,
				GameEventType.HeroStatsChanged
			};
		}

		/// <summary>
		/// It checks if user's reward last data update is later than seen.
		/// If everything is up to date it returns false.
		/// </summary>
		/// <returns><c>true</c> if my secret reward ready; otherwise, <c>false</c>.</returns>
		public static bool MySecretRewardReady()
		{
			return GameMaster.World.SecretCodes.IsMyRewardReady();
		}

		public static bool OtherSecretRewardReady()
		{
			return GameMaster.World.SecretCodes.IsOtherRewardReady();
		}

		/// <summary>
		/// True when either the player's own secret-code reward or the other reward reported by
		/// SecretCodes is ready.
		/// </summary>
		public static bool IsAnySecretRewardReady()
		{
			return (MySecretRewardReady() || OtherSecretRewardReady());
		}

		public static HashSet<GameEventType> SecretCodeEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.HeroStatsChanged,
				GameEventType.NewSecretCodeRewards
			};
		}

		public static HashSet<GameEventType> SecretCodeEventHash()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.HeroStatsChanged,
				GameEventType.NewSecretCodeRewards
			};
		}

		/// <summary>
		/// With the EarnGemsBadge flag, claimable goal rewards also light this badge; without it
		/// only a ready secret-code reward does.
		/// </summary>
		public static bool BottomMenuMore()
		{
			if (GameMaster.Flags.EarnGemsBadge)
			{
				return (GameMaster.Quests.GoalsRewardsCount() > 0) || IsAnySecretRewardReady();
			}
			else 
			{
				return IsAnySecretRewardReady();
			}
		}

		/// <summary>
		/// Reports done only under EarnGemsBadge and only while goal rewards wait; without the flag
		/// it is always false.
		/// </summary>
		public static bool BottomMenuEarnGemsDone()
		{
			if (GameMaster.Flags.EarnGemsBadge)
			{
				return (GameMaster.Quests.GoalsRewardsCount() > 0);
			}
			return false;
		}

		public static int NewMailMessagesCountMenuMore()
		{
			return GameMaster.Hero.Stats.UnreadMessages;
		}

		/// <summary>
		/// The More entry's bottom counter reuses the bottom mail count and its rules.
		/// </summary>
		public static int CountMoreMenuBottom()
		{
			return NewMailMessagesCountMenuBottom();
		}

		public static bool BottomMenuExclamationMark()
		{
			return AreSupportUnreadMessagesAvailable();
		}

		/// <summary>
		/// Zero when the mailbox button is disabled in the More menu, and zero while any
		/// secret-code reward is ready so that badge is not joined by a mail count; otherwise the
		/// unread message count from hero stats.
		/// </summary>
		public static int NewMailMessagesCountMenuBottom()
		{
			if (QLBottomMenuBehaviour.IsButtonDisabledInMenuMore(MainMenuElement.MailBox))
			{
				return 0;
			}

			if (IsAnySecretRewardReady())
			{
				return 0;
			} else
			{
				return GameMaster.Hero.Stats.UnreadMessages;
			}
		}

		// Location Entrance
		public static bool CityDone()
		{
			// The city counts as done as soon as any one part is done: a full bank, a ready tavern
			// stew or a guild joined since LastGuildID, while shop and forge return false. Done
			// then zeroes CityCounter and suppresses CityExclamation.
			return BankIsFull() || ShopDone() || ForgeDone() || TavernDone() || GuildDone();
		}

		public static int CityCounter()
		{
			// Sum of the part counters; bank, shop and forge give zero here, so the value is the
			// tavern count plus the guild count.
			return CityDone() ? 0 : BankCounter() + ShopCounter() + ForgeCounter() + TavernCounter() + GuildCount();
		}

		public static bool CityExclamation()
		{
			// Any one part's mark lights the city, unless the city is done.
			return CityDone() ? false : ShopExclamationMark() || ForgeExclamation() || ShouldShowBarterShopExclamationMark() || GuildShopExclamationMarkDelegate();
		}

		/// <summary>
		/// Union of the event sets of the bank, alchemy lab, shop, forge, tavern, barter shop and
		/// guild.
		/// </summary>
		public static HashSet<GameEventType> CityEvents()
		{
			var combinedEvents = new HashSet<GameEventType>();
			combinedEvents.UnionWith(BankEvents());
			combinedEvents.UnionWith(AlchemyLabEvents());
			combinedEvents.UnionWith(ShopEvents());
			combinedEvents.UnionWith(ForgeEvents());
			combinedEvents.UnionWith(TavernEvents());
			combinedEvents.UnionWith(GetBarterShopBadgeRefreshEvents());
			combinedEvents.UnionWith(GuildEvents());
			return combinedEvents;
		}

		// Journey
		public static bool JourneyDone()
		{
			// Done means a journey reward is waiting: never while Docks is locked, while a mission
			// is in progress or with no journey missions; otherwise the JourneyReward stat or any
			// completed mission makes it true.
			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Docks)) // Journey is disabled with Docks
				return false;

			if (GameMaster.World.CurrentMission != null) // CurrentMission is initialized only when hero is on journey
				return false;

			if ((GameMaster.World.JourneyMissions == null) || (GameMaster.World.JourneyMissions.Count < 1))
				return false;

			if (GameMaster.Hero.Stats.JourneyReward)
                return true;

			foreach (Mission mission in GameMaster.World.JourneyMissions.GetAll().Each())
			{
				if (mission.Completed) // One ready mission is enough
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Counts free journey slots while the hero is on a journey. Zero when Docks is locked, the
		/// mission list is null, the hero is not on a journey, or any mission is completed, leaving
		/// that case to the done state. Otherwise it is AvailableJourneyMissions minus one when a
		/// current mission exists. Example: 3 available with a current mission gives 2.
		/// </summary>
		public static int JourneyInactiveCounter()
		{
			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Docks)) // Journey is disabled with Docks
				return 0;

			List<Mission> journeyMissions = GameMaster.World.JourneyMissions.GetAll();
			if ((journeyMissions == null) || !GameMaster.World.JourneyMissions.IsOnJourney())
				return 0;

			foreach (Mission mission in journeyMissions.Each())
			{
				if (mission.Completed)
					return 0;
			}

			int busyMissions = 0;
			foreach (Mission mission in journeyMissions.Each())
			{
				if (mission.Completed)
					busyMissions++;
			}

			if (GameMaster.World.JourneyMissions.CurrentMission != null)
				busyMissions++;

			return GameMaster.World.JourneyMissions.AvailableJourneyMissions() - busyMissions;
		}

		/// <summary>
		/// Counterpart for a hero not on a journey: zero when Docks is locked, the mission list is
		/// null, a journey is under way or any mission is completed; otherwise
		/// AvailableJourneyMissions less the completed missions. Example: 4 available and none
		/// completed gives 4.
		/// </summary>
		public static int JourneyCounter()
		{
			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Docks)) // Journey is disabled with Docks
				return 0;

			List<Mission> journeyMissions = GameMaster.World.JourneyMissions.GetAll();
			if ((journeyMissions == null) || GameMaster.World.JourneyMissions.IsOnJourney())
				return 0;
			
			foreach (Mission mission in journeyMissions.Each())
			{
				if (mission.Completed) // Intro Badge			
					return 0;
			}

			int completedMissions = 0;
			foreach (Mission mission in journeyMissions.Each())
			{
				if (mission.Completed) // IAA Badges
					completedMissions++;
			}

			return GameMaster.World.JourneyMissions.AvailableJourneyMissions() - completedMissions; // IAP Badges
		}

		public static HashSet<GameEventType> JourneyEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewAchievementQuests, // they are recalculated on this event
				GameEventType.NewJourneyMissions, // updated on this event
				GameEventType.JourneyFinished, // updated on this event
				GameEventType.NewJourneyShips,
				GameEventType.CurrentJourneyMissionChanged,
				GameEventType.HeroStateChanged, // badge is visible when HeroState is Happy. Yet it can be in the Battle and we need badge to be hidden then
				GameEventType.HeroStatsChanged,
			};
		}

		// News carousel
		public static int NewsCounter()
		{
			// Counts entries of the obtained news feed whose IsNew flag is set; an empty list
			// gives zero.
			int res = 0;
			List<News> list = GameMaster.World.NewsFeed.ObtainNews;
			for (int i = 0; i < list.Count; ++i)
			{
				if (list[i].IsNew)
				{
					++res;
				}
			}
			return res;
		}

		public static int NewsTopCounter()
		{
			// Same count over the news carousel tops.
			int res = 0;
			List<NewsTop> list = GameMaster.World.NewsCarousel.ObtainTops;
			for (int i = 0; i < list.Count; ++i)
			{
				if (list[i].IsNew)
				{
					++res;
				}
			}
			return res;
		}

		public static HashSet<GameEventType> NewsBadgeActions()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewsCountChanged
			};
		}

		//"Exclamation, if item is new from last visit"
		public static HashSet<GameEventType> ItemsIndexBadgeActions()
		{
			return new HashSet<GameEventType>() {
				GameEventType.ItemsIndexSeenChanged
			};
		}

		public static HashSet<GameEventType> ItemsIndexOrbBadgeActions()
		{
			return new HashSet<GameEventType>() {
				GameEventType.ItemsIndexSeenChanged
			};
		}

		public static bool ShowItemsIndexBadge()
		{
			// Asks the ItemsIndex service for items beyond the home-badge seen state stored in
			// GameplaySettings; the orb variant below uses its own seen store, so the two badges
			// clear independently.
			var itemsIndex = Di.Resolve<ItemsIndex>();
			return itemsIndex.HasNewItems(GameplaySettings.ItemsIndexSeenHomeBadge.Get());
		}

		public static bool ShowItemsIndexOrbsBadge()
		{
			var itemsIndex = Di.Resolve<ItemsIndex>();
			return itemsIndex.HasNewOrbs(GameplaySettings.ItemsIndexSeenOrbsBadge.Get());
		}

		////Daily Points
		public static int DailyPointsRewardCount()
		{
			return GameMaster.World.DailyPoints.DailyPointsRewardCount();
		}

		//Keys
		public static int GetUniversalKeysAmount()
		{
			return GameMaster.Hero.Gear.GetUniversalKeysAmount();
		}

		public static int GetUniversalKeysAmountIfKeyIsNotDocked()
		{
			// Universal keys count only while no universal key is selected; any nonzero
			// SelectedUniversalKey gives zero.
			return GameplaySettings.SelectedUniversalKey == 0 ? GameMaster.Hero.Gear.GetUniversalKeysAmount() : 0;
		}

		//Quests
		public static int QuestsNewCountBottomMenu()
		{
			// The bottom menu shows new quests only when no reward of any kind is claimable;
			// otherwise zero, so the reward badge stands alone.
			return IsAnyQuestRewardAvailable() ? 0 : GameMaster.Quests.AvailableQuestsCount();
		}

		public static int QuestsNewCount()
		{
			// Same rule, but only quest rewards suppress the new-quest count.
			return IsQuestsRewardAvailable() ? 0 : GameMaster.Quests.QuestsNewCount();
		}

		public static int QuestsRewardCount()
		{
			return GameMaster.Quests.QuestsRewardCount();
		}

		public static int GoalsRewardsCount()
		{
			return GameMaster.Quests.GoalsRewardsCount();
		}

		public static bool IsQuestsRewardAvailable()
		{
			return QuestsRewardCount() > 0;
		}

		public static bool IsDailyTaskRewardAvailable()
		{
			return DailyPointsRewardCount() > 0;
		}

		public static bool IsGoalsRewardAvailable()
		{
			return GoalsRewardsCount() > 0;
		}

		public static bool IsAnyQuestRewardAvailable()
		{
			// Under EarnGemsBadge goal rewards are left out here, since BottomMenuMore and
			// BottomMenuEarnGemsDone count them under that flag; without it goal, quest, daily
			// point and mini-event milestone rewards all count.
			if (GameMaster.Flags.EarnGemsBadge)
			{
				return (GameMaster.Quests.QuestsRewardCount() > 0) || (DailyPointsRewardCount() > 0) || GameMaster.World.MiniEvents.CanAnyMilestoneBeClaimed();
			}
			return (GameMaster.Quests.GoalsRewardsCount() > 0) || (GameMaster.Quests.QuestsRewardCount() > 0) || (DailyPointsRewardCount() > 0) || GameMaster.World.MiniEvents.CanAnyMilestoneBeClaimed();
		}

		/// <summary>
		/// Frame number of the last gear scan and its result; together they let repeated calls
		/// within one frame reuse the count.
		/// </summary>
		private static int _newGearCountFrame;
		private static int _newGearCount;
		/// <summary>
		/// With CacheNewItemsCount the count comes from World.Items on every call. Without it the
		/// gear inventory is scanned at most once per Unity frame, counting items GameplaySettings
		/// marks as new this session, and later calls in the same frame return the stored value.
		/// </summary>
		public static int NewGearCount()
		{
			if (GameMaster.Flags.CacheNewItemsCount) {
				_newGearCount = GameMaster.World.Items.NewGearsCount();
			} else if (Time.frameCount != _newGearCountFrame) {
				_newGearCountFrame = Time.frameCount;
				List<GearItem> gear = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Gear);
				_newGearCount = 0;
				for (int i = 0; i < gear.Count; ++i) {
					if(GameplaySettings.IsSessionNew(gear[i].ID)) _newGearCount++;
				}
			}
			return _newGearCount;
		}
		/// <summary>
		/// Frame and result cache for the orb count, used the same way as the gear cache.
		/// </summary>
		private static int _newOrbsCountFrame;
		private static int _newOrbsCount;
		/// <summary>
		/// Same two paths as NewGearCount, over the glyph inventory.
		/// </summary>
		public static int NewOrbsCount()
		{
			if (GameMaster.Flags.CacheNewItemsCount) {
				_newOrbsCount = GameMaster.World.Items.NewOrbsCount();
			} else if (Time.frameCount != _newOrbsCountFrame) {
				_newOrbsCountFrame = Time.frameCount;
				List<GearItem> glyphs = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Glyphs);
				_newOrbsCount = 0;
				for (int i = 0; i < glyphs.Count; ++i) {
					if(GameplaySettings.IsSessionNew(glyphs[i].ID)) _newOrbsCount++;
				}
			}
			return _newOrbsCount;
		}
		/// <summary>
		/// Frame and result cache for the scheme count.
		/// </summary>
		private static int _newSchemesCountFrame;
		private static int _newSchemesCount;
		/// <summary>
		/// With the new parts UI the count comes from NewSchemesInfoBadge and the cache is
		/// bypassed. Otherwise a scheme counts when its amount reaches PartsRequiredCount and its
		/// ID is not yet in MergeReadyParts. Example: 10 of 10 parts and not in the list counts; 9
		/// of 10 does not.
		/// </summary>
		public static int NewSchemesCount()
		{
			if (GameMaster.Flags.IsUsingNewPartsUI) {
				return NewSchemesInfoBadge();
			}
			if (GameMaster.Flags.CacheNewItemsCount) {
				_newSchemesCount = GameMaster.World.Items.NewPartsCount();
			} else if (Time.frameCount != _newSchemesCountFrame) {
				_newSchemesCountFrame = Time.frameCount;
				List<GearItem> schemes = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Schemes);
				_newSchemesCount = 0;
				for (int i = 0; i < schemes.Count; ++i) {
					if (schemes[i].Amount >= schemes[i].PartsRequiredCount && !GameplaySettings.MergeReadyParts.Get().Contains(schemes[i].ID)) _newSchemesCount++;
				}
			}
			return _newSchemesCount;
		}

		//Heroes inventory items (gear + glyphs + schemes)
		public static int NewHeroInventoryItems()
		{
			// Without a hero there is no gear to read, so the total is zero.
			if (GameMaster.Hero == null)
				return 0;
			return NewGearCount() + NewOrbsCount() + NewSchemesCount();
		}

		//Battle locations
		public static bool IsAnyLocationRewardReadyNormal()
		{
			return IsAnyRewardToCollectOnDifficulty(BattleDifficulty.Normal);
		}

		public static bool IsAnyLocationRewardReadyHard()
		{
			return IsAnyRewardToCollectOnDifficulty(BattleDifficulty.Hard);
		}

		public static bool IsAnyLocationRewardReadyHell()
		{
			return IsAnyRewardToCollectOnDifficulty(BattleDifficulty.Hell);
		}

		private static bool IsAnyRewardToCollectOnDifficulty(BattleDifficulty difficulty)
		{
			return GameMaster.World.BattleLocations.IsAnyRewardToCollectOnDifficulty(difficulty);
		}

		/// <summary>
		/// CollectionBadges stores, per collection, the highest slot number whose badge was viewed.
		/// A collection with no entry leaves slots at 0 from TryGetValue, so no slot from 1 up
		/// counts as viewed. Example: stored 2 means slots 1 and 2 are viewed and slot 3 is not.
		/// </summary>
		private static bool IsCollectionSlotBadgeViewed(CollectionsType type, int slotNumber)
		{
			int slots;
			GameplaySettings.CollectionBadges.Get().TryGetValue(type, out slots);
			return slots >= slotNumber;
		}

		// extracted due to possibility of high number of slots and possibility of slots badges turn off
		public static bool IsExclamationBadgeActiveForCollectionSlot(CollectionsType type, int slotNumber)
		{
			// A slot shows the mark when hero stats say it can be unlocked and its number is above
			// the viewed level.
			return GameMaster.Hero.Stats.CollectionSlotCanBeUnlocked(type, slotNumber) && !IsCollectionSlotBadgeViewed(type, slotNumber);
		}

		/// <summary>
		/// Overload for callers that need only the answer; the slot number found is discarded.
		/// </summary>
		private static bool IsCollectionAbleToUnlockSlot(CollectionsType type)
		{
			int slotNumber = 0;
			return IsCollectionAbleToUnlockSlot(type, ref slotNumber);
		}

		// only display for not yet unlocked, meaning that only one slot might display at a time
		public static bool IsCollectionAbleToUnlockSlot(CollectionsType type, ref int slotNumber)
		{
			// Returns true for the first unlockable, unviewed slot and writes its number to
			// slotNumber; on false slotNumber keeps the caller's value. Example: a maximal slot
			// number of 4 scans slots 1, 2 and 3.
			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeaturesUnlock.TypeFromCollection(type)))
			{
				return false;
			}

			int maximalNumberOfSlotsForCollection = GameMaster.Hero.Stats.GetMaximalCollectionSlotNumber(type);
			for (int i = 1, slotsCount = maximalNumberOfSlotsForCollection; i < slotsCount; ++i) // note that first slot is never unlockable
			{
				if (IsExclamationBadgeActiveForCollectionSlot(type, i))
				{
					slotNumber = i;
					return true;
				}
			}
			return false;
		}

		public static bool IsAnyCollectionAbleToDisplayBadge()
		{
			// Checks collections 1, 2 and 3 in that order and stops at the first with a badge.
			return Collection1ExclamationBadgeAction() ||
				Collection2ExclamationBadgeAction() ||
				Collection3ExclamationBadgeAction();
		}

		public static bool Collection1ExclamationBadgeAction()
		{
			return IsCollectionAbleToUnlockSlot(CollectionsType.Collection1);
		}

		public static bool Collection2ExclamationBadgeAction()
		{
			return IsCollectionAbleToUnlockSlot(CollectionsType.Collection2);
		}

		public static bool Collection3ExclamationBadgeAction()
		{
			return IsCollectionAbleToUnlockSlot(CollectionsType.Collection3);
		}

		public static HashSet<GameEventType> CollectionsBadgeEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.HeroInventoryChanged,
				GameEventType.HeroStatsChanged,

				// in case user viewed the badge
				GameEventType.RefreshCollectionBadges
			};
		}

		public static HashSet<GameEventType> GameEventsForRefreshingEventBadges()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.NewEvent,
				GameEventType.EventExpired,
				GameEventType.NewEventProgressInfo,
				GameEventType.EventMilestoneClaimed,
				GameEventType.ChestPurchased,
				GameEventType.HeroStatsChanged
			};
		}

		public static bool IsAnyNewEventAvailable()
		{
			// Set when any sub-event reports IsNewEvent, but hidden while a free event chest, a
			// claimable event badge or a free spin count is showing, so those take priority. A
			// null sub-event list or seen dictionary gives false.
			bool result = false;
			var allSubEvents = GameMaster.World.EventNew.GetAllSubEvents();
			var dicOfSubEvents = GameplaySettings.EventsSeen.Get();

			if (allSubEvents == null || dicOfSubEvents == null)
				return false;

			for (int i = 0; i < allSubEvents.Count; ++i)
			{
				if (allSubEvents[i].IsNewEvent())
				{
					result = true;
				}
			}
			return !FreeEventChestCallBadge()
				   && !WorldPanelEventBadge()
				   && WorldPanelEventCounterBadge() == 0
				   && result;
		}
		
		public static bool WorldPanelEventBadge()
		{
			// Goes through every SubeventType value, skipping the listed obsolete and unknown
			// ones, and stops at the first type with something to claim.
			bool eventsResult = false;
		
			var enumValues = Enum.GetValues(typeof(SubeventType));
			foreach (SubeventType type in enumValues)
			{
				// Skip items that were added in order to be able to display obsolete locations and we don't need them to trigger any badges
				if (type == SubeventType.ChestBuyEvent_OBSOLETE ||
					type == SubeventType.ChestBuyGolden_OBSOLETE ||
					type == SubeventType.ShoppingMall ||
					type == SubeventType.SpinBuy_OBSOLETE ||
					type == SubeventType.Unknown)	
				{
					continue;
				}

				eventsResult = IsEventGotSomethingToClaimNew(type);

				if (eventsResult)
				{
					break;
				}
			}

			return eventsResult;
		}

		/// <summary> If free opening is possible, this event badge has priority </summary>
		public static bool FreeEventChestCallBadge()
		{
			return GameMaster.Hero.Stats.NextFreeEventChestTime == 0;
		}

		/// <summary>
		/// Sum of free spins over the Spin1 to Spin5 sub-events, zero while WorldPanelEventBadge
		/// shows. Example: Spin1 with 2 free spins, Spin3 with 1 and no claimable milestones gives
		/// 3.
		/// </summary>
		public static int WorldPanelEventCounterBadge()
		{
			// not in Result convention because one of the events not allow to show counter when free opening is possible
			if (WorldPanelEventBadge()) { return 0; }

			int resultCount = 0;
			resultCount += HowManyFreeSpinsGotEvent(SubeventType.Spin1);
			resultCount += HowManyFreeSpinsGotEvent(SubeventType.Spin2);
			resultCount += HowManyFreeSpinsGotEvent(SubeventType.Spin3);
			resultCount += HowManyFreeSpinsGotEvent(SubeventType.Spin4);
			resultCount += HowManyFreeSpinsGotEvent(SubeventType.Spin5);
			return resultCount;
		}

		/// <summary>
		/// TopupPremiumDaily never reports on its own; its claimable milestones are counted under
		/// SpendPremiumDaily, so both light one badge. A missing sub-event gives false; otherwise a
		/// claimable milestone or a free call is enough.
		/// </summary>
		public static bool IsEventGotSomethingToClaimNew(SubeventType type)
		{	
			if (type == SubeventType.TopupPremiumDaily) { return false; }

			SubEvent currentEvent = GameMaster.World.EventNew.GetSubEventByType(type);
			if (currentEvent == null) { return false; }

			bool eventPremiumMilestonesAvailable = false;
			if (currentEvent.Type == SubeventType.SpendPremiumDaily) {
				SubEvent topupEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.TopupPremiumDaily);
				if (topupEvent != null) {
					eventPremiumMilestonesAvailable = topupEvent.HaveClaimAbleMilestone();
				}
			}

			return currentEvent.HaveClaimAbleMilestone() || currentEvent.HaveFreeCall()
				   || eventPremiumMilestonesAvailable;
		}

		public static int HeroNewItemsCountDelegate()
		{
			// The collections exclamation takes priority, and the new-item count is zero while it
			// shows.
			return HeroExclamationMarkDelegate() ? 0 : NewHeroInventoryItems();
		}

		public static bool HeroExclamationMarkDelegate()
		{
			return IsAnyCollectionAbleToDisplayBadge();
		}

		/// <summary>
		/// A missing sub-event gives zero, and so does one with a claimable milestone, leaving that
		/// to the exclamation badge; otherwise its free spins amount.
		/// </summary>
		public static int HowManyFreeSpinsGotEvent(SubeventType subeventType)
		{
			// not in Result convention because of one of the conditions is not show any counter in such cases
			SubEvent se = GameMaster.World.EventNew.GetSubEventByType(subeventType);
			if (se == null) { return 0; }

			return se.HaveClaimAbleMilestone() ? 0 : se.FreeSpinsAmount();
		}

		//Should be shown only if level is more or equal to tent unlocked perk level
		public static bool GuildTentExclamationMarkDelegate()
		{
			// Compares the fame perk's current experience with the total needed for the level
			// after the hero's FameLevel. Example: at fame level 3 the experience total for level
			// 4 is required, and reaching or passing it gives true.
			Perks famePerk = Di.Resolve<PerksList>().GetPerksOfType("fame_level");
			int guildTentUnlockFameLevel = GameMaster.Hero.Stats.FameLevel;
			int requiredFameLevel = guildTentUnlockFameLevel + 1;
			int currentFameExp = famePerk.GetCurrentExperience();
			int requiredFameExp = famePerk.GetTotalExpToLevel(requiredFameLevel);
			return currentFameExp >= requiredFameExp;
		}
		
		/// <summary>
		/// A GuildID of 0 means no guild and gives zero. The guild comes from Guilds.GetGuild with
		/// the second argument true; if it loads and CanHandleJoinRequest refuses, the count is
		/// zero and the error text is dropped, and a guild that does not load also gives zero.
		/// </summary>
		public static int GuildJoinRequestsCount()
		{
			int guildId = GameMaster.Hero.Stats.GuildID;
			if (guildId == 0)
			{
				return 0;
			}

			Guild guild = Di.Resolve<Guilds>().GetGuild(guildId, true);
			string errorString;
			if (guild != null && !guild.CanHandleJoinRequest(out errorString)) {
				return 0;
			}
			return guild == null ? 0 : guild.JoinRequestsCount();
		}

		/// <summary>
		/// The guild count yields to both the done state and the exclamation mark; only without
		/// them is it join requests plus unseen guild_info chat messages.
		/// </summary>
		public static int GuildCount()
		{
			return GuildDone() || ShouldShowGuildExclamationMark() ? 0 : GuildManage() + GuildInfoChatCount();
		}

		/// <summary>
		/// If hero joined guild it should be counted as done action
		/// </summary>
		public static bool GuildDone()
		{
			// Compares with LastGuildID from GameplaySettings: staying in the guild whose ID is
			// stored there does not count as done.
			return GameMaster.Hero.IsInGuild() && (GameMaster.Hero.Stats.GuildID != GameplaySettings.LastGuildID.Get());
		}

		/// <summary>
		/// No guild (ID 0) or no loaded guild gives false; otherwise true when the guild master is
		/// not active.
		/// </summary>
		public static bool CanChangeGuildMaster()
		{
			int guildId = GameMaster.Hero.Stats.GuildID;
			if (guildId == 0)
			{
				return false;
			}

			Guild guild = Di.Resolve<Guilds>().GetGuild(guildId, true);
			if (guild != null)
			{
				return !guild.GuildMasterIsActive;
			}
			return false;
		}

		public static int GuildManage()
		{
			return GuildJoinRequestsCount();
		}

		public static bool ShouldShowGuildExclamationMark()
		{
			// Shown when the hero is outside a guild, or the guild house or shop has something,
			// but never while GuildDone is true.
			return ((!GameMaster.Hero.IsInGuild()) || GuildHouseExclamationMarkDelegate() || GuildShopExclamationMarkDelegate()) && !GuildDone();
		}

		public static HashSet<GameEventType> GuildEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.GuildsUpdated,
				GameEventType.HeroStatsChanged,
				GameEventType.ChatMessagesUpdated,
				GameEventType.ChatMessagesRead,
				GameEventType.GuildHouseAcademyBonusStatusChanged,
				GameEventType.GuildHouseDonateStatusChanged
			};
		}

		public static HashSet<GameEventType> GuildShopEvents()
		{
			return new HashSet<GameEventType>()
			{
				GameEventType.GuildShopUpdated
			};
		}

		public static int GuildInfoChatCount()
		{
			// Unseen messages of the guild_info channel, zero when no Chat service resolves.
			var chat = Di.Resolve<Chat>();
			if (chat == null)
			{
				return 0;
			}
			return chat.GetUnseenMessagesCount("guild_info");
		}

		public static int PrivateChatCount()
		{
			var chat = Di.Resolve<Chat>();
			if (chat == null)
			{
				return 0;
			}
			return chat.GetUnseenPrivateMessagesCount();
		}

		/// <summary>
		/// Behind the ShowGuildHouseBadge flag; a missing GuildTreasures service gives false.
		/// </summary>
		public static bool GuildDonateIsPossible()
		{
			if (!GameMaster.Flags.ShowGuildHouseBadge)
			{
				return false;
			}
			var guildTreasures = Di.Resolve<GuildTreasures>();

			if (guildTreasures == null)
			{
				return false;
			}

			return guildTreasures.CanDonateGuild();
		}

		/// <summary>
		/// Same gating as donation, against the academy bonus service and its tribute check.
		/// </summary>
		public static bool GuildTributeIsAfterCooldown()
		{
			if (!GameMaster.Flags.ShowGuildHouseBadge)
			{
				return false;
			}
			var guildAcademyBonuses = Di.Resolve<GuildAcademyBonuses>();
			if (guildAcademyBonuses == null)
			{
				return false;
			}

			return guildAcademyBonuses.CanTributeGuildAcademy();
		}

		public static bool GuildHouseExclamationMarkDelegate()
		{
			return GuildDonateIsPossible() || GuildTributeIsAfterCooldown();
		}

		/// <summary>
		/// Behind ShowGuildShopBadge, marks the first guild shop when it started after the time
		/// stored in GuildShopLastOpened. Example: opened at 1000 with a shop start of 1500 gives
		/// true; a start of 1000 gives false.
		/// </summary>
		public static bool GuildShopExclamationMarkDelegate()
		{
			if (!GameMaster.Flags.ShowGuildShopBadge)
			{
				return false;
			}

			GuildShop guildShop = GameMaster.World.GuildShops.GetFirst();

			if (guildShop == null)
			{
				return false;
			}

			return guildShop.StartTimestamp > GameplaySettings.GuildShopLastOpened.Get();
		}

		public static bool BattleEventExclamationBadgeDelegate()
		{
			// We might not have new battle event at this moment.
			// It happens if we get GM request for an event's start time 
			//(when the game is actively running) 
			// and the event is shorter then the game session.
			BattleEvent currentEvent = GameMaster.World.BattleEvent;
			if (currentEvent == null || !currentEvent.IsEventAvailable())
			{
				return false;
			}
			// Seen state is kept per EventNew.Id, and the event counts as new until that ID is in
			// BattleEventsSeen.
			int eventId = GameMaster.World.EventNew.Id;

			var seenEvents = GameplaySettings.BattleEventsSeen.Get();
			if (seenEvents == null)
			{
				GLog.Warning("Already seen battle event ids list is null from Settings");
				return false;
			}
			
			return !seenEvents.Contains(eventId);
		}

		/// <summary>
		/// Compares each milestone's current claimable flag with the flag stored in
		/// MilestonesBadgeState, and reports true at the first milestone that is claimable now but
		/// was not stored as claimable. Example: current [true, true, false] against stored [true,
		/// false, false] gives true at index 1. Without milestones to collect, or when the arrays
		/// differ in length, it gives false.
		/// </summary>
		public static bool BattleEventDoneDelegate()
		{
			BattleEvent battleEvent = Di.Resolve<BattleEvent>();
			bool hasMilestonesToCollect = battleEvent.HasMilestonesToCollect();
			if (!hasMilestonesToCollect)
			{
				return false;
			}

			bool[] claimableMilestonesState = battleEvent.GetMilestonesClaimableState();
			// The stored flags become an array so they can be compared index by index with the
			// current ones.
			bool[] seenClaimableMilestonesState = GameplaySettings.MilestonesBadgeState.Get().ToArray();

			// Milestones array lenght might be changed after some GM tables update
			if (claimableMilestonesState.Length != seenClaimableMilestonesState.Length)
			{
				return false;
			}

			bool isAnyMilestoneToClaim = false;
			for (int i = 0; i < claimableMilestonesState.Length; i++)
			{
				bool isCurMilestClaimable = claimableMilestonesState[i];
				if (!isCurMilestClaimable)
				{
					continue;
				}

				bool isCurMilestSeen = seenClaimableMilestonesState[i];
				bool isNewMilestReached = !isCurMilestSeen;
				if (isNewMilestReached)
				{
					isAnyMilestoneToClaim = true;
					break;
				}
			}
			return isAnyMilestoneToClaim;
		}

		public static bool MilestonesDoneDelegate()
		{
			BattleEvent battleEvent = Di.Resolve<BattleEvent>();
			// True while the battle event has any milestone to collect, seen or not.
			return battleEvent.HasMilestonesToCollect();
		}

		public static bool BattleEventMultiplierExclamationBadgeDelegate()
		{
			// We might not have new battle event with multiplier at this moment.
			// It happens if we get GM request for an event's start time 
			//(when the game is actively running) 
			// and the event is shorter then the game session.
			BattleEvent currentEvent = GameMaster.World.BattleEvent;
			if (currentEvent == null || !currentEvent.IsEventAvailable())
			{
				return false;
			}

			// Same check as the battle event badge, against the separate BattleEventMultiplierSeen
			// list.
			int eventId = GameMaster.World.EventNew.Id;

			var list = GameplaySettings.BattleEventMultiplierSeen.Get();
			if (list == null)
			{
				GLog.Warning("Already seen battle event multiplier ids list is null from Settings");
				return false;
			}

			return !list.Contains(eventId);
		}

		/// <summary>
		/// Sums the Amount of every gift stack, not the number of stacks: stacks of 3 and 2 give 5.
		/// A null gift list gives zero.
		/// </summary>
		public static int AvailableGifts()
		{
			var gifts = GameMaster.World.Items.GetAllGifts();

			if (gifts == null) { return 0; }

			int gift_num = 0;

			for (int i = 0, c = gifts.Count; i < c; ++i)
			{
				gift_num += gifts[i].Amount;
			}

			return gift_num;
		}

		public static bool ArenaExclamation()
		{
			// Lights when the hero has lost league fights or a league promotion is ready to show.
			return GameMaster.Hero.Stats.LeagueLostFights > 0 || GameMaster.World.PvpLeaguePromotionInfo.IsReadyToShow;
		}

		/// <summary>
		/// Only with the remind popup flag, Google Play available and a local social user; then
		/// true when SocialLogin reports no logged-in assigned hero.
		/// </summary>
		public static bool IsHeroNotAssignedToGameCenter()
		{
			if (!GameMaster.Flags.IsGameCenterRemindPopupEnabled)
			{
				return false;
			}
			if (!GPGWrapper.IsGooglePlayAvailable()) {
				return false;
			}
			if (Social.localUser == null) {
				return false;
			}
			return !SocialLogin.IsLoggedInAndHaveAssignedHero();
		}

		public static bool NewsNewBadge()
		{
			// Lights only when no regular news item is new but some carousel top is, so this and
			// the news counter never show together.
			return NewsCounter() == 0 && NewsTopCounter() > 0;
		}

		public static bool AreSupportUnreadMessagesAvailable()
		{
			return QLHelpshift.Instance.GetUnreadMessagesCount() > 0;
		}

		/// <summary>
		/// Zero unless the new parts UI flag is on; counts scheme parts that are new for the home
		/// badge.
		/// </summary>
		public static int NewSchemesInfoBadge()
		{
			if (!GameMaster.Flags.IsUsingNewPartsUI) {
				return 0;
			}
			var parts = GameMaster.World.Items.GetInventoryItems(InventoryType.Schemes);
			int result = 0;
			foreach (var part in parts) {
				if (IsPartNew(part, true)) {
					result++;
				}
			}
			return result;
		}

		/// <summary>
		/// A part is new only when it combines into something, has reached PartsRequiredCount and
		/// has not been seen; homeBadge picks the home-badge seen store over the general one, so
		/// each badge clears separately. Example: 5 of 5 parts and not seen gives true; 4 of 5
		/// gives false whatever was seen.
		/// </summary>
		public static bool IsPartNew(GearItem part, bool homeBadge=false)
		{
			if (part == null || part.ShardCombineItemTemplateID == null) {
				return false;
			}
			if (part.Amount < part.PartsRequiredCount) {
				return false;
			}
			return homeBadge ? !GameplaySettings.IsPartSeenHomeBadge(part.TemplateID) : !GameplaySettings.IsPartSeen(part.TemplateID);
		}

		public static bool QuestEventsDoneDelegate()
		{
			// Done for quest events when the feature is unlocked and any mini-event milestone can
			// be claimed.
			return GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.QuestEvents) && GameMaster.World.MiniEvents.CanAnyMilestoneBeClaimed();
		}

		public static bool QuestEventDoneDelegate(MiniEvent miniEvent)
		{
			// Per-event form: passes the hero's stored state for this mini-event to its milestone
			// check.
			return GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.QuestEvents) && miniEvent.CanAnyMilestoneBeClaimed(GameMaster.World.HeroMiniEvents.Get(miniEvent.ID)); 
		}

		/// <summary>
		/// True for any mini-event that wants its exclamation and whose ID is not in
		/// SeenQuestEvents; false when the feature is locked or the mini-event list is missing.
		/// </summary>
		public static bool QuestEventsExclamationDelegate()
		{
			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.QuestEvents))
			{
				return false;
			}
			MiniEvents miniEvents = GameMaster.World.MiniEvents;
			if (miniEvents == null)
			{
				return false;
			}
			List<MiniEvent> events = miniEvents.GetAll();
			if (events == null)
			{
				return false;
			}
			List<int> seenMiniEvents = GameplaySettings.SeenQuestEvents.Get();
			return events.Any(x => x.ShouldShowExclamationBadge && !seenMiniEvents.Any(y => y == x.ID));
		}

		/// <summary>
		/// A quests group shows its done mark while one of its milestones waits to be claimed.
		/// </summary>
		public static bool QuestQuestsGroupDelegate(QuestsGroup questsGroup)
		{
			return questsGroup != null && questsGroup.IsAvailable && questsGroup.CanAnyMilestoneBeClaimed();
		}

		/// <summary>
		/// A quests group shows its exclamation mark until the player has seen it, as the group decides.
		/// </summary>
		public static bool QuestsGroupExclamationDelegate(QuestsGroup questsGroup)
		{
			return questsGroup != null && questsGroup.IsAvailable && questsGroup.ShouldShowExclamationBadge;
		}

		public static bool QuestEventsExclamationDelegate(MiniEvent miniEvent)
		{
			// Single-event form of the seen check above, under the same feature gate.
			return GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.QuestEvents) && miniEvent.ShouldShowExclamationBadge && !GameplaySettings.SeenQuestEvents.Get().Any(x => x == miniEvent.ID);
		}
	}
}
