/*
 * Checks the alert shown when the gear page's add slots is used without enough gems. Alert() walks
 * from the main hero screen through the tab menu, the gear inventory's add slots label and the
 * expand popup's yes button, and returns the alert's buttons in order. The test uses Cancel first,
 * which leaves the main hero screen in place. It then opens the alert again and uses Buy, which
 * switches to the premium shops on its gems tab without sending user/extendinventory/.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The gear page's add slots with fewer gems than the ten slots cost: the alert's buttons.</summary>
	public class BagExtendTests
	{
		// The gear page's add slots, then the expand popup's Expand: the too few gems alert's shown buttons.
		private static QLButtonLoader[] Alert()
		{
			var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero);
			// The first button loader in the tab menu is tapped; the inventory panel is then
			// picked by its _type, not by position.
			HeroPagesTests.Tap(HeroWorld.Get<TabMenuBehaviour>(panel, "_tabMenu").GetComponentInChildren<QLButtonLoader>());
			var gear = panel.GetComponentsInChildren<QLInventoryPanelBehaviour>().Single(p => HeroWorld.Get<InventoryType>(p, "_type") == InventoryType.Gear);
			// The add slots label's button is invoked directly, with no tap through the input
			// system.
			HeroWorld.Get<TMPro.TextMeshProUGUI>(gear, "_labelAddSlots").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			GameSession.WaitFor("the expand popup", () => PopupManager.Instance.IsPopupVisible(PopupType.ExpandStorage));
			HeroPagesTests.Tap(HeroWorld.Get<QLButtonLoader>(Object.FindObjectOfType<QLExpandStoragePopup>(), "_buttonYes"));
			GameSession.WaitFor("the alert", () => PopupManager.Instance.IsPopupVisible(PopupType.Alert));
			// The buttons come in the popup's child order, which the test expects to be Buy, then
			// Cancel.
			return PopupManager.Instance.GetCurrentPopup().GetComponentsInChildren<QLButtonLoader>();
		}

		[Fact]
		public void TheTooFewGemsAlertsBuyOpensTheGemShop_AndItsCancelClosesIt()
		{
			using (var session = HeroWorld.Start("Heroes/data/bag"))
			{
				var buttons = Alert();
				Assert.Equal(new[] { Lexicon.Get(LexiconTags.B_BUY), Lexicon.Get(LexiconTags.B_CANCEL) },
					buttons.Select(b => HeroWorld.Text(b.GetComponentInChildren<QLButtonContent>().gameObject, "_buttonText")));
				// buttons[1] is Cancel.
				HeroPagesTests.Tap(buttons[1]);
				GameSession.WaitFor("the alert closed", () => !PopupManager.Instance.IsPopupVisible(PopupType.Alert));
				Assert.Equal(SceneSwitcher.GameplayScreen.MainHero, GameMaster.Switcher.CurrentScreen);

				// Cancel closed the alert, so the whole chain is walked again before its first
				// button, Buy, is tapped.
				HeroPagesTests.Tap(Alert()[0]);
				GameSession.WaitFor("the gem shop", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PremiumShops && !GameMaster.Switcher.DuringTransition());
				// The snap's current index must equal the Gems tab's value in the PremiumShopTabs
				// enum.
				Assert.Equal((int)QLPremiumShopsBehaviour.PremiumShopTabs.Gems, HeroWorld.Get<ScrollRectSnap>(Object.FindObjectOfType<QLPremiumShopsBehaviour>(), "_snap").GetCurrentIndex());
				// Neither button extends the bag: no user/extendinventory/ request is ever sent.
				Assert.DoesNotContain(session.Server.Requests, r => r.Path == "user/extendinventory/");
			}
		}
	}
}
