/*
 * ShopJobsTests exercises the shops, the store, chest opening, the spin wheel, daily points, the
 * daily bonus and energy buying. Start prepares the session in the same order as the loading
 * screen: it sets the platform, resets the data root, checks and loads static data, fetches the
 * asset list, sends client/init and marks the game as playing. Screen and Popup open a screen or
 * popup and wait until it has settled. Text reads a named child's TMP text. Every test then works
 * through the objects the game itself uses and checks the server requests and balances that
 * follow.
 */
using System.Linq;
using Network.Tests;
using Newtonsoft.Json;
using Questland;
using TMPro;
using Tornelia.Stone.Utils;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace GameTests.Shops
{
	/// <summary>
	/// The shop, store, chest, spin, daily reward and energy jobs, each from the game's own host
	/// (the switcher, the popup manager, a shop's slot, the store object) on the world that the
	/// client/init answer of Shops/data fills.
	/// </summary>
	public class ShopJobsTests
	{
		/// <summary>
		/// This is the data folder that Start uses unless a caller passes another one.
		/// </summary>
		internal const string Data = "Shops/data";

		internal static GameSession Start(string data = Data)
		{
			// the device the game runs on: an Android one, as the game's Device maps this machine
			Application.platform = RuntimePlatform.Android;
			var session = new GameSession(data);
			// the game's data tree, as its DataRoot sets it (a test elsewhere may have pointed it at its own)
			DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
			// as the loading screen does: the static data check, then the asset list it names (the chest's art)
			var checkedData = false;
			// The callback stores LoadStoredData's result. The wait therefore ends only if that
			// load returns true; otherwise it runs until its time limit.
			GameMaster.World.StaticData.CheckForNewData(() => checkedData = GameMaster.World.StaticData.LoadStoredData());
			GameSession.WaitFor("the static data check", () => checkedData);
			// A nullable bool is used so the wait ends on either outcome; the outcome itself is
			// not checked.
			bool? listed = null;
			GameMaster.Resources.DownloadAssetsList(ok => listed = ok, Settings.Instance.NewAssetsCRC.Get());
			GameSession.WaitFor("the asset list", () => listed != null);
			// client/init is sent before GameMaster.IsPlaying is set, so the hero and the world
			// are filled when the flag turns on.
			session.Send(new ClientInitRequest());
			// the hero is loaded: the loading screen's last step puts the game in play
			GameMaster.IsPlaying = true;
			return session;
		}

		internal static T Screen<T>(SceneSwitcher.GameplayScreen screen) where T : Component
		{
			GameMaster.Switcher.ShowScreen(screen, null, null, true);
			GameSession.WaitFor("the screen " + screen, () => GameMaster.Switcher.CurrentScreen == screen && GameMaster.Switcher.GetCurrentPanel() != null
				&& !GameMaster.Switcher.DuringTransition());
			// GetComponent returns null when the current panel has no T.
			return GameMaster.Switcher.GetCurrentPanel().GetComponent<T>();
		}

		internal static T Popup<T>(PopupType type, object parameter = null) where T : GenericPopupBehaviour
		{
			// Closing everything first makes the new popup the current one, which the type check
			// in the wait relies on.
			PopupManager.Instance.CloseAllPopups();
			PopupManager.Instance.ShowPopup(type, parameter);
			GameSession.WaitFor("the popup " + type, () => PopupManager.Instance.GetCurrentPopup() is T);
			return PopupManager.Instance.GetCurrentPopup() as T;
		}

		internal static string Text(Component host, string field)
		{
			// The child is found by the name given as field. A missing child, or one without
			// TMP_Text, throws.
			return host.transform.Find(field).GetComponent<TMP_Text>().text;
		}

		[Fact]
		public void BarterShop_FromTheSwitcher_ListsItsOffers_BuysOne_RefusesOneShortOfGold()
		{
			using (var session = Start())
			{
				// The PVP tab is set before the screen opens, so the panel opens on it.
				QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.PVP);
				var panel = Screen<QLBarterShopMainPanelBehaviour>(SceneSwitcher.GameplayScreen.BarterShop);
				// the sold-out offer stays listed
				var slots = panel.GetComponentsInChildren<QLBarterShopOfferSlot>().ToDictionary(slot => Text(slot, "_name"));
				Assert.Equal(new[] { "EMBERBLADE", "LEATHER VEST", "OAK SHIELD" }, slots.Keys.OrderBy(name => name));
				Assert.Equal("0/2", Text(slots["OAK SHIELD"], "_limit"));

				// the vest's 2000 gold are more than the hero's 1250: refused before any request
				slots["LEATHER VEST"].OnClickBuy();
				// The first tap on the vest must not send a request, so the single barter request
				// below comes from the shield.
				slots["OAK SHIELD"].OnClickBuy();
				GameSession.WaitFor("the bought shield", () => GameMaster.World.Items.GetItem(9004) != null);

				var sent = session.Server.Requests.Single(r => r.Path == "shops/bartershopbuy/");
				Assert.Equal("7", sent.Fields["shopID"]);
				Assert.Equal("71", sent.Fields["componentID"]);
				Assert.Equal(950, GameMaster.Hero.Stats.Money.Basic);
				// The PVP shop's offer 71 records one use after the purchase.
				Assert.Equal(1, GameMaster.World.BarterShops.GetShop(BarterShopType.PVP).GetOffers(0).First(o => o.ID == 71).Uses);
				Assert.Equal("owned 1", Text(slots["OAK SHIELD"], "_ownedAmount"));
			}
		}

		[Fact]
		public void Store_DeclinesThePurchaseItStarts_VerifiesAPaidOneItself()
		{
			using (var session = Start())
			{
				// Unknown marks that no verified purchase event has arrived yet.
				Store.ProductType bought = Store.ProductType.Unknown;
				GameMaster.Events.AddDelegate(GameEventType.ProductPurchased, e => bought = ((PremiumStoreProduct.Verified)e.Parameter).Type);
				Assert.Contains(GameMaster.Store.GetAllProducts(), p => p.ProductType == Store.ProductType.Gems1 && p.ID == "com.tornelia.questland.gems_1");

				// The 7 passed here reappears in the confirm request's products_subids[] field.
				GameMaster.Store.BuyProduct(Store.ProductType.Gems1, 7);
				// A predicate that is never true makes RunUntil run the loop for the whole 0.3,
				// giving any request time to appear.
				GameSession.RunUntil(() => false, 0.3);
				Assert.DoesNotContain(session.Server.Requests, r => r.Path.StartsWith("payments/"));
				Assert.Equal(40, GameMaster.Hero.Stats.Money.Premium);

				// the shop hands over a paid purchase with its Google Play receipt
				var signed = JsonConvert.SerializeObject(new { orderId = "GPA.0001", productId = "com.tornelia.questland.gems_1", purchaseTime = 1700000000000, purchaseToken = "token-1" });
				var receipt = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = "GPA.0001", Payload = JsonConvert.SerializeObject(new { json = signed, signature = "sig-1" }) });
				// Pending means the store holds the purchase while the game verifies it with the
				// server.
				Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.PurchaseForTest("com.tornelia.questland.gems_1", "GPA.0001", receipt));
				GameSession.WaitFor("the verified purchase", () => bought != Store.ProductType.Unknown);

				var sent = session.Server.Requests.Single(r => r.Path.StartsWith("payments/"));
				// The only payments request must be the Android confirm.
				Assert.Equal("payments/androidconfirm/", sent.Path);
				Assert.Equal("7", sent.Fields["products_subids[]"]);
				Assert.Equal("com.tornelia.questland.gems_1", sent.Fields["product"]);
				Assert.Contains("\"purchaseToken\":\"token-1\"", sent.Fields["transaction_data"]);
				Assert.Equal(Store.ProductType.Gems1, bought);
				// Premium rises from 40 to 140 once the purchase has been verified.
				Assert.Equal(140, GameMaster.Hero.Stats.Money.Premium);
			}
		}

		[Fact]
		public void ChestOpening_FromItsPanel_SendsTheOpeningTheDrawReachesTheWorldAndThePanelIsLeft()
		{
			using (var session = Start())
			{
				Draws draws = null;
				// The chest's draws arrive in the ChestRewardReady event's parameter.
				GameMaster.Events.AddDelegate(GameEventType.ChestRewardReady, e => draws = e.Parameter as Draws);

				GameMaster.Switcher.ShowChestOpening(GameMaster.World.ChestShop.GetChestById(31));
				GameSession.WaitFor("the chest's draw", () => draws != null);

				Assert.Equal(SceneSwitcher.GameplayScreen.ChestOpening, GameMaster.Switcher.CurrentScreen);
				Assert.False(NetworkManager.IsReloading);
				// Last reads the newest buy request, which must name chest 31 and the premium
				// method.
				var sent = session.Server.Requests.Last(r => r.Path == "chestshop/buy/");
				Assert.Equal("31", sent.Fields["chestID"]);
				Assert.Equal("premium", sent.Fields["method"]);
				var draw = draws.GetDraw(0);
				Assert.Equal("Emberblade", draw.MainItem.Name);
				// The draw's main item is Emberblade, and its one extra item comes in an amount of
				// 200.
				Assert.Equal(200, draw.ExtraItems.Single().Amount);
				Assert.Equal(15, GameMaster.Hero.Stats.Money.Premium);
				Assert.NotNull(GameMaster.World.Items.GetItem(9005));

				// the belt stops at the drawn item and the chest opens; its animation shows the
				// reward, whose buttons wake first (the flags' delay); back goes to the chests' shop
				var panel = GameMaster.Switcher.ChestOpeningPanel();
				// GameStart.Placeholders.Get reads the panel's own fields by their names.
				var chest = (Animator)GameStart.Placeholders.Get(panel, "_chestAnimator");
				// The chest's animator must set isReady before ShowReward is called.
				GameSession.WaitFor("the chest ready", () => chest.GetBool("isReady"));
				panel.ShowReward();
				var reward = (QLRewardPanel)GameStart.Placeholders.Get(panel, "_rewardPanel");
				GameSession.WaitFor("the reward panel", () => reward.gameObject.activeSelf);
				// (the server's answers list no premium item shop)
				panel.GoBack();
				GameSession.WaitFor("the premium shops", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PremiumShops && !GameMaster.Switcher.DuringTransition());
				Assert.False(NetworkManager.IsReloading);
				var snap = (ScrollRectSnap)GameStart.Placeholders.Get(GameMaster.Switcher.PremiumShopsPanel(), "_snap");
				// Going back must land the premium shops on the Chests tab.
				Assert.Equal((int)QLPremiumShopsBehaviour.PremiumShopTabs.Chests, snap.GetCurrentIndex());
			}
		}

		[Fact]
		public void GemShop_OnThePremiumShopsGemsPage_ListsAPackPerGemProduct_ItsPurchaseStaysUnpaid()
		{
			using (var session = Start())
			{
				var log = new System.Collections.Generic.List<string>();
				Application.LogCallback keep = (message, stack, type) => log.Add(message);
				Application.logMessageReceived += keep;
				try
				{
					// as the top bar's gems button does
					GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Gems, true);
					GameSession.WaitFor("the premium shops", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PremiumShops && !GameMaster.Switcher.DuringTransition());
					var snap = (ScrollRectSnap)GameStart.Placeholders.Get(GameMaster.Switcher.PremiumShopsPanel(), "_snap");
					var offers = snap.GetCenteredObject().GetComponent<GemShopPanel>().GetComponentsInChildren<QLGemShopProduct>();
					// Only the first word of each _gems label is compared, in the order the offers
					// appear on the centred page.
					Assert.Equal(new[] { "100", "300", "550", "1200", "2500", "6500", "14000", "30000" }, offers.Select(offer => Text(offer, "_gems").Split(' ')[0]));
					Assert.All(offers, offer => Assert.False(offer.transform.Find("_downloading").gameObject.activeSelf));

					// The third offer, the 550-gem pack, is bought; the log must show its
					// InitiatePurchase line with subId 9.
					offers[2].Purchase();
					GameSession.WaitFor("the declined payment", () => log.Any(line => line.Contains("PaymentDeclined")));
				}
				finally
				{
					Application.logMessageReceived -= keep;
				}
				Assert.Contains(log, line => line.Contains("InitiatePurchase: product( com.tornelia.questland.gems_3 ), subId: ( 9 )"));
				Assert.Contains(log, line => line.Contains("PaymentDeclined"));
				Assert.DoesNotContain(session.Server.Requests, r => r.Path.StartsWith("payments/"));
				// The declined payment sends no payments request, and premium stays at 40.
				Assert.Equal(40, GameMaster.Hero.Stats.Money.Premium);
			}
		}

		[Fact]
		public void SpinWheel_SpinsForGemsAndLandsOnTheServersSlot()
		{
			using (var session = Start())
			{
				SpinResult result = null;
				GameMaster.Events.AddDelegate(GameEventType.SpinResult, e => result = e.Parameter as SpinResult);
				var panel = Screen<QLSpinPanelBehaviour>(SceneSwitcher.GameplayScreen.Spin);
				// The spin type is set before Setup, because Setup builds the wheel from it.
				panel.SelectedSpinType = SpinType.Normal;
				panel.Setup();
				// the wheel's eight wedges: the spin's three slots show their items' icons, the others are hidden
				var wedges = panel.transform.Find("_wholeCircle").GetComponentsInChildren<QLNewSpinSlot>(true);
				// Inactive wedges are included because GetComponentsInChildren is called with
				// true, which gives eight wedges with the first three shown.
				Assert.Equal(new[] { true, true, true, false, false, false, false, false }, wedges.Select(w => w.gameObject.activeSelf));
				Assert.All(wedges.Take(3), w => Assert.NotNull(w.GetComponentInChildren<QLItemIcon>()));

				panel.OnClickForGemsButton();
				GameSession.WaitFor("the spin's result", () => result != null);
				// the wheel's animation calls these when it slows down and ends
				panel.gameObject.SendMessage("IsReadyToStopSpinning", null, SendMessageOptions.DontRequireReceiver);
				panel.gameObject.SendMessage("OnAnimationEnd", null, SendMessageOptions.DontRequireReceiver);

				Assert.Contains(session.Server.Requests, r => r.Path == "spin/buy/");
				Assert.Equal(new[] { 2 }, result.SlotsToShow);
				Assert.Equal(30, GameMaster.Hero.Stats.Money.Premium);
				// The wheel must rest at 45 degrees on z, compared to three decimal places.
				Assert.Equal(45f, panel.transform.Find("_wholeCircle").localEulerAngles.z, 3);
				// The next normal spin costs 20 premium.
				Assert.Equal(20, GameMaster.World.Spins.GetSpin(SpinType.Normal).GetSpinPrice(1).Premium);
			}
		}

		[Fact]
		public void DailyPoints_OnTheDailyTasksPage_CollectTheReachedReward()
		{
			using (var session = Start())
			{
				// The stored quest type makes the quests screen open on the daily tasks page.
				GameplaySettings.LastQuestType.Set(QuestType.DailyTask);
				var panel = Screen<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
				var slots = panel.GetComponentsInChildren<QLQuestPointRewardSlot>();
				// Each slot shows its gold amount when its gold container is active, and its
				// premium amount otherwise.
				Assert.Equal(new[] { "x150", "x10" }, slots.Select(slot => slot.transform.Find("_goldContainer").gameObject.activeSelf ? Text(slot, "_goldAmount") : Text(slot, "_premiumAmount")));

				// the second reward wants 80 points, the hero has 60
				slots[1].transform.Find("_premiumButton").GetComponent<Button>().onClick.Invoke();
				slots[0].transform.Find("_goldButton").GetComponent<Button>().onClick.Invoke();
				GameSession.WaitFor("the quests/collectdailytasksreward/ request", () => session.Server.Requests.Any(r => r.Path == "quests/collectdailytasksreward/"));
				// The test waits both for no request in progress and for the claim rewards popup,
				// so the answer has been applied before the checks.
				GameSession.WaitFor("its answer and the claim rewards popup", () => !GameMaster.Network.IsRequestInProgress() && PopupManager.Instance.GetCurrentPopup() is QLClaimRewardsPopup);

				// Only one collect request exists, the one sent from the first slot's tap, and it
				// carries rewardNO "1".
				Assert.Equal("1", session.Server.Requests.Single(r => r.Path == "quests/collectdailytasksreward/").Fields["rewardNO"]);
				Assert.Equal(1400, GameMaster.Hero.Stats.Money.Basic);
				// Only the first slot is marked done.
				Assert.True(slots[0].transform.Find("_doneIcon").gameObject.activeSelf);
				Assert.False(slots[1].transform.Find("_doneIcon").gameObject.activeSelf);
				Assert.IsType<QLClaimRewardsPopup>(PopupManager.Instance.GetCurrentPopup());
			}
		}

		[Fact]
		public void DailyBonus_ClaimsTodaysRewardFromThePopup()
		{
			using (var session = Start())
			{
				// false is passed to the popup as its parameter.
				var popup = Popup<QLDailyBonusPopupBehaviour>(PopupType.DailyBonus, false);
				// a slot a day, in the days' order, today's the first
				var days = popup.GetComponentsInChildren<QLRewardSlotBehaviour>();
				Assert.Equal(new[] { 100, 0, 300 }, days.Select(day => day.SlotReward.GoldReward));
				Assert.Equal(new[] { 0, 5, 0 }, days.Select(day => day.SlotReward.PremiumReward));
				// Only the first slot is today's slot.
				Assert.Equal(new[] { true, false, false }, days.Select(day => day.IsTodaySlot));

				popup.GetReward();
				GameSession.WaitFor("the user/dailybonus/ request", () => session.Server.Requests.Any(r => r.Path == "user/dailybonus/"));
				GameSession.WaitFor("the daily bonus taken", () => GameMaster.Hero.Stats.DailyBonusRewardsTaken == 1);

				Assert.Equal("getbonus", session.Server.Requests.Last(r => r.Path == "user/dailybonus/").Fields["task"]);
				// Basic money reads 1350 once the bonus has been applied.
				Assert.Equal(1350, GameMaster.Hero.Stats.Money.Basic);
				// the next one waits for the day's timer
				Assert.Null(GameMaster.World.DailyBonus.CurrentReward());
			}
		}

		[Fact]
		public void EnergyPopup_BuysEnergyForGems()
		{
			using (var session = Start())
			{
				var popup = Popup<QLEnergyPopupBehaviour>(PopupType.EnergyPopup);
				// The label reads "2 left" before the purchase and "1 left" after it.
				Assert.Equal("2 left", Text(popup, "_txtEnergyLeft"));

				popup.BuyEnergy();
				GameSession.WaitFor("the user/buyenergy/ request", () => session.Server.Requests.Any(r => r.Path == "user/buyenergy/"));
				// The checks wait until no request is in progress, so the answer's values are in
				// place.
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());

				// Energy reaches 80 and premium falls to 20 once the answer has been applied.
				Assert.Equal(80, GameMaster.Hero.Stats.Energy);
				Assert.Equal(20, GameMaster.Hero.Stats.Money.Premium);
				Assert.Equal("1 left", Text(popup, "_txtEnergyLeft"));
			}
		}
	}
}
