using System.Linq;
using Network.Tests;
using Questland;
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
				GameMaster.Events.AddDelegate(GameEventType.ChestShopLoaded, e => loaded = true);
				var shop = ScreensWorld.Screen<QLChestShopPanelBehaviour>(SceneSwitcher.GameplayScreen.ChestShop, () => GameMaster.Switcher.ShowChestShopScreen());
				var chests = shop.GetComponentsInChildren<QLChestBehaviour>().Where(c => c.gameObject.activeInHierarchy).ToList();
				Assert.Equal(new[] { ChestKind.ChestSilver, ChestKind.ChestGolden }, chests.Select(c => c.ChestKind));
				Assert.True(loaded);

				chests[1].OnClickBuy10();
				Assert.Equal("32", ScreensWorld.Sent(session, "chestshop/buy10/").Fields["chestID"]);
				GameSession.WaitFor("the drawn item", () => GameMaster.World.Items.GetItem(9111) != null);
				Assert.Equal(0, GameMaster.Hero.Stats.Money.Premium);
			}
		}
	}
}
