using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine.UI;
using Xunit;
using static GameTests.Shops.ShopJobsTests;

namespace GameTests.Shops
{
	/// <summary>
	/// A barter shop of two pages (Shops/data/barter: the honor shop's gear, paid in honor tokens, and
	/// its shields, one paid in gems), its tabs, the currencies its top shows and the ones its offers' buttons show.
	/// </summary>
	public class BarterTabsTests
	{
		[Fact]
		public void BarterShop_SwitchesBetweenItsTwoPages_EachShowingItsCurrencies()
		{
			using (Start(Data + "/barter"))
			{
				QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.PVP);
				var shop = Screen<QLBarterShopMainPanelBehaviour>(SceneSwitcher.GameplayScreen.BarterShop).GetComponentInChildren<QLBarterShopPanelBehaviour>();
				GameSession.WaitFor("the gear page's offer", () => Offers(shop).SequenceEqual(new[] { "LEATHER VEST" }));
				var tabs = shop.GetComponentsInChildren<QLBarterShopTabBehaviour>().ToDictionary(tab => Text(tab, "_name"));
				Assert.Equal(new[] { "GEAR", "SHIELDS" }, tabs.Keys.OrderBy(name => name));
				Assert.Equal(new[] { "Honor Token 35" }, Currencies(shop));
				Assert.Equal(new[] { "B_BUY Honor Token 20" }, Buttons(shop));

				// The shields' tab shows its page, whose offer is paid in gems.
				tabs["SHIELDS"].transform.Find("_button").GetComponent<Button>().onClick.Invoke();
				GameSession.WaitFor("the shields' page's offer", () => Offers(shop).SequenceEqual(new[] { "OAK SHIELD" }));
				Assert.Equal(new[] { "Honor Token 35", "Gems 40" }, Currencies(shop));
				Assert.Equal(new[] { "B_BUY Gems 30" }, Buttons(shop));

				tabs["GEAR"].transform.Find("_button").GetComponent<Button>().onClick.Invoke();
				GameSession.WaitFor("the gear page's offer again", () => Offers(shop).SequenceEqual(new[] { "LEATHER VEST" }));
				Assert.Equal(new[] { "Honor Token 35" }, Currencies(shop));
			}
		}

		private static string[] Offers(QLBarterShopPanelBehaviour shop)
		{
			return shop.GetComponentsInChildren<QLBarterShopOfferSlot>().Select(slot => Text(slot, "_name")).ToArray();
		}

		/// <summary>The offers' buy buttons: each one's title, its currency's picture and the price beside it.</summary>
		private static string[] Buttons(QLBarterShopPanelBehaviour shop)
		{
			return shop.GetComponentsInChildren<QLBarterShopOfferSlot>().Select(slot => slot.GetComponentInChildren<QLButtonContent>())
				.Select(button => Text(button, "_buttonText") + " "
				+ button.GetComponentInChildren<QLItemIcon>().Item.Name + " " + Text(button, "_secondaryText")).ToArray();
		}

		/// <summary>The currencies the shop's top shows: each one's name and the amount the hero holds.</summary>
		private static string[] Currencies(QLBarterShopPanelBehaviour shop)
		{
			return shop.GetComponentsInChildren<QLGuildTributeAmountSlot>()
				.Select(slot => slot.GetComponentInChildren<QLItemIcon>().Item.Name + " " + Text(slot, "_textAmount")).ToArray();
		}
	}
}
