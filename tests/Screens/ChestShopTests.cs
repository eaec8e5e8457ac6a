/*
 * The chest shop screen must list the active chests, silver then golden. Buying ten golden chests
 * sends chestID 32, the drawn item 9111 reaches the world, and the gems drop to 0. A second test
 * buys ten of the first chest and then ten of the second. The second buy shows the not enough gems
 * popup, sends no further request and logs no exception.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Screens.Tests
{
	public class ChestShopTests
	{
		[Fact]
		public void TheChestShop_ListsTheShopsChests_BuysTenOfOne()
		{
			using (var session = ScreensWorld.Start())
			{
				var loaded = false;
				// The delegate is not removed; it only sets this test's local flag.
				GameMaster.Events.AddDelegate(GameEventType.ChestShopLoaded, e => loaded = true);
				var shop = ScreensWorld.Screen<QLChestShopPanelBehaviour>(SceneSwitcher.GameplayScreen.ChestShop, () => GameMaster.Switcher.ShowChestShopScreen());
				var chests = shop.GetComponentsInChildren<QLChestBehaviour>().Where(c => c.gameObject.activeInHierarchy).ToList();
				// Only chests whose GameObjects are active in the hierarchy are listed, in the
				// order the panel holds them.
				Assert.Equal(new[] { ChestKind.ChestSilver, ChestKind.ChestGolden }, chests.Select(c => c.ChestKind));
				Assert.True(loaded);

				chests[1].OnClickBuy10();
				// ScreensWorld.Sent returns the session's chestshop/buy10/ request, whose chestID
				// must be "32".
				Assert.Equal("32", ScreensWorld.Sent(session, "chestshop/buy10/").Fields["chestID"]);
				GameSession.WaitFor("the drawn item", () => GameMaster.World.Items.GetItem(9111) != null);
				// The premium balance must read 0 once the purchase has been processed.
				Assert.Equal(0, GameMaster.Hero.Stats.Money.Premium);
			}
		}

		/// <summary>
		/// Ten silver chests spend the gems; ten epic ones then show the not enough gems popup, which
		/// the event without a top-up part leaves without rewards.
		/// </summary>
		[Fact]
		public void TenChestsPastTheGemsShowTheNotEnoughGemsPopup()
		{
			using (var session = ScreensWorld.Start())
			{
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				var shop = ScreensWorld.Screen<QLChestShopPanelBehaviour>(SceneSwitcher.GameplayScreen.ChestShop, () => GameMaster.Switcher.ShowChestShopScreen());
				var chests = shop.GetComponentsInChildren<QLChestBehaviour>().Where(c => c.gameObject.activeInHierarchy).ToList();
				// The first buy spends the gems and must draw item 9111.
				chests[0].OnClickBuy10();
				GameSession.WaitFor("the drawn item", () => GameMaster.World.Items.GetItem(9111) != null);

				chests[1].OnClickBuy10();
				GameSession.WaitFor("the not enough gems popup", () => PopupManager.Instance.IsPopupVisible(PopupType.NotEnoughGems));
				Application.logMessageReceived -= log;
				Assert.Empty(thrown);
				// Exactly one buy10 request was sent, so the second purchase was stopped before
				// any request reached the server.
				Assert.Single(session.Server.Requests, r => r.Path == "chestshop/buy10/");
				PopupManager.Instance.CloseAllPopups();
			}
		}
	}
}
