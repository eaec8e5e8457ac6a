using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using UnityEngine;
using Xunit;
using static GameTests.Shops.ShopJobsTests;

namespace GameTests.Shops
{
	/// <summary>
	/// The lists of what a purchase may give: the drop rates of the chests and packages (Shops/data/droprates
	/// with the server's drop rates flag on, Shops/data with it off) and the rewards of the welcome
	/// offers (Shops/data/welcomeoffer with one offer, Shops/data/starterpack with two).
	/// </summary>
	public class RewardListsTests
	{
		/// <summary>The lines a drop rates' list shows, in their order.</summary>
		private static string[] Lines(Component holder)
		{
			var info = (UUIDropRateInfo)GameStart.Placeholders.Get(holder, "_dropRateInfo");
			return info.transform.Find("_textContainer").GetComponentsInChildren<TMP_Text>(true).Select(line => line.text).ToArray();
		}

		private static bool Shown(Component holder)
		{
			return ((Component)GameStart.Placeholders.Get(holder, "_dropRateInfo")).gameObject.activeSelf;
		}

		/// <summary>
		/// The chest shop's chests by kind, the buy popup of the box from a reward's tap, and the
		/// possible rewards list of the festival chest, as its event page opens it.
		/// </summary>
		private static (Dictionary<ChestKind, QLChestBehaviour> chests, QLPackageItemBuyPopup package, QLPossibleRewardsPopupBehaviour rewards) Open(DropRatesData festival)
		{
			var chests = Screen<QLChestShopPanelBehaviour>(SceneSwitcher.GameplayScreen.ChestShop).GetComponentsInChildren<QLChestBehaviour>().ToDictionary(chest => chest.ChestKind);
			PopupManager.Instance.CloseAllPopups();
			GearItem.OnRewardTap(GearItem.CreateItem(3101, 1), 1);
			GameSession.WaitFor("the package's buy popup", () => PopupManager.Instance.GetCurrentPopup() is QLPackageItemBuyPopup);
			var package = (QLPackageItemBuyPopup)PopupManager.Instance.GetCurrentPopup();
			var rewards = Popup<QLPossibleRewardsPopupBehaviour>(PopupType.RewardsListPopup, new QLPossibleRewardsPopupBehaviour.Config
			{
				ItemsToDisplay = new List<GearItem> { GearItem.CreateItem(2004, 1), GearItem.CreateItem(2003, 1) },
				dropRates = festival
			});
			return (chests, package, rewards);
		}

		[Fact]
		public void DropRates_WithTheServersFlag_ChestsAPackageAndAPossibleRewardsListListTheirLines_WithoutItTheyAreHidden()
		{
			var thrown = new List<string>();
			Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
			Application.logMessageReceived += log;
			try
			{
				DropRatesData festival;
				using (Start(Data + "/droprates"))
				{
					// both of the server's event chests stay in the shop
					Assert.Equal(new uint[] { 35, 36 }, GameMaster.World.ChestShop.GetEventChests().Select(chest => chest.ID));
					festival = GameMaster.World.ChestShop.GetChestById(35).DropRates;
					var (chests, package, rewards) = Open(festival);
					// a line per group and quality, then each extra: an empty line and its chance
					// (an item's, or a loot's header with its own lines; one of a type the client does not know, none)
					Assert.Equal(new[] { ChestKind.ChestGolden, ChestKind.ChestSilver }, chests.Keys.OrderBy(kind => kind));
					var silver = new[] { "common gear 70%", "rare gear 25%", "epic gear 5%", "rare orb 100%", "\n", "Emberblade 3%", "\n", "extra loot 1%", "legendary gear 100%" };
					Assert.Equal(silver, Lines(chests[ChestKind.ChestSilver]));
					Assert.Equal(new[] { "epic gear 90%", "legendary gear 10%" }, Lines(chests[ChestKind.ChestGolden]));
					Assert.Equal(new[] { "common gear 80%", "rare gear 20%" }, Lines(package));
					Assert.Equal(new[] { "rare gear 60%", "epic gear 40%", "\n", "Oak Shield 10%" }, Lines(rewards));
					Assert.All(new Component[] { chests[ChestKind.ChestSilver], package, rewards }, holder => Assert.True(Shown(holder)));

					// the premium shops' chests page: its bronze chest, which the server doesn't list, shows no lines
					GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Chests, true);
					GameSession.WaitFor("the premium shops", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PremiumShops && !GameMaster.Switcher.DuringTransition());
					var page = GameMaster.Switcher.PremiumShopsPanel().GetComponentsInChildren<QLChestBehaviour>().ToDictionary(chest => chest.ChestKind);
					Assert.Equal(silver, Lines(page[ChestKind.ChestSilver]));
					Assert.Empty(Lines(page[ChestKind.ChestBronze]));
				}
				using (Start())
				{
					var (chests, package, rewards) = Open(festival);
					Assert.False(Shown(chests[ChestKind.ChestSilver]));
					Assert.False(Shown(package));
					Assert.False(Shown(rewards));
				}
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Empty(thrown);
		}

		/// <summary>The reward slots of an offer's view: each reward's name and amount.</summary>
		private static string[] Rewards(QLSpecialOfferBehaviour offer)
		{
			return offer.GetComponentsInChildren<SpecialOfferRewardSlot>().Select(slot => Text(slot, "_textItemDesc").Trim() + " " + Text(slot, "_textAmount")).ToArray();
		}

		[Fact]
		public void WelcomeOffer_ItsOfferScreenAndTheStarterPackListTheirRewards()
		{
			var thrown = new List<string>();
			Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
			Application.logMessageReceived += log;
			try
			{
				// as at launch, no other screen is shown: one an earlier test left (the premium shops, which
				// show the offers the hero gets) is left for an empty one
				if (GameMaster.Switcher != null)
					Screen<QLEmptyPanelBehaviour>(SceneSwitcher.GameplayScreen.Empty);
				// one welcome offer: the loading screen shows its screen
				using (Start(Data + "/welcomeoffer"))
				{
					// as at launch, no welcome offer was shown before
					GameplaySettings.LastSpecialOfferID = 0;
					Assert.True(GameMaster.World.HeroWelcomeOffer.TryDisplaySpecialOfferPanel());
					GameSession.WaitFor("the welcome offer's screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.SpecialOffer && !GameMaster.Switcher.DuringTransition());
					var panel = GameMaster.Switcher.GetCurrentPanel().GetComponent<QLSpecialOfferPanelBehaviour>();
					// the main reward (the blade) is the ribbon's
					Assert.Equal(new[] { "ENERGY STEW <color=#FAE3A5FF>x5</color>", "OAK SHIELD <color=#FAE3A5FF>x1</color>" },
						Rewards(panel.GetComponentInChildren<QLSpecialOfferBehaviour>()));
					// its close button leads to the world
					panel.Close();
					GameSession.WaitFor("the world", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.World && !GameMaster.Switcher.DuringTransition());
				}
				// two: the world shows the starter pack, an offer on each side
				using (Start(Data + "/starterpack"))
				{
					PopupManager.Instance.CloseAllPopups();
					GameMaster.World.HeroWelcomeOffer.TryDisplayStarterPack(() => { });
					GameSession.WaitFor("the starter pack popup", () => PopupManager.Instance.GetCurrentPopup() is QLStarterPackPopup);
					var pack = (QLStarterPackPopup)PopupManager.Instance.GetCurrentPopup();
					Assert.Equal(new[] { "OAK SHIELD <color=#FAE3A5FF>x1</color>", "ENERGY STEW <color=#FAE3A5FF>x10</color>" },
						Rewards((QLSpecialOfferBehaviour)GameStart.Placeholders.Get(pack, "_leftSpecialOffer")));
					Assert.Equal(new[] { "ENERGY STEW <color=#FAE3A5FF>x5</color>", "OAK SHIELD <color=#FAE3A5FF>x1</color>" },
						Rewards((QLSpecialOfferBehaviour)GameStart.Placeholders.Get(pack, "_rightSpecialOffer")));
					// and its close button closes it
					pack.Close();
					GameSession.WaitFor("the starter pack to close", () => !pack.gameObject.activeInHierarchy);
				}
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Empty(thrown);
		}
	}
}
