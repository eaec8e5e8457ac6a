/*
 * Tests the shop rules: what the shops list, what a gem shortage or a claimed tier stops before
 * any request, and what a refused purchase leaves. Each test opens a disposable session through
 * the statically imported Start. It then drives game code or sends requests, and checks the
 * requests the test server recorded together with the hero's money and world state.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine.Purchasing;
using Xunit;
using static GameTests.Shops.ShopJobsTests;

namespace GameTests.Shops
{
	/// <summary>
	/// The rules the shop jobs rest on: what is listed, what a shortage or a limit stops before any
	/// request, what an empty answer and a refused request leave behind.
	/// </summary>
	public class ShopRulesTests
	{
		[Fact]
		public void ShopLists_FollowSlotsLevelsAndLimits()
		{
			using (var session = Start())
			{
				// the client/init answer has no premium item shop; the shops' reload lists it
				session.Send(new ShopItemsRequest());
				// The premium shop is read only after the reload request, since it is missing from
				// the initial answer.
				var premium = GameMaster.World.Shops.GetShopByType(ShopType.Premium);
				var barter = GameMaster.World.BarterShops.GetShop(BarterShopType.PVP);

				Assert.Equal(new uint[] { 2003, 2004 }, premium.Items.Select(i => i.TemplateID));
				Assert.Equal(2004u, premium.GetItemAtSlot(2).TemplateID);
				Assert.Empty(barter.GetOffers(1));
				// An unlisted barter shop comes back as null, not as an empty shop.
				Assert.Null(GameMaster.World.BarterShops.GetShop(BarterShopType.Event));
				var offers = barter.GetOffers(0);
				Assert.Equal(1, offers.First(o => o.ID == 73).Uses);
				Assert.Equal(new uint[] { 1 }, barter.GetItemsCurrencies(0).Select(c => c.TemplateID));
			}
		}

		[Fact]
		public void EnergyPopup_SecondBuyCostsMoreThanTheGemsLeft()
		{
			using (var session = Start())
			{
				var popup = Popup<QLEnergyPopupBehaviour>(PopupType.EnergyPopup, "UUIEnergyPopup");
				popup.BuyEnergy();
				popup.BuyEnergy();
				// The condition is never true, so this runs for the full 0.3 and gives a second
				// request time to be recorded if one were sent.
				GameSession.RunUntil(() => false, 0.3);

				Assert.Single(session.Server.Requests, r => r.Path == "user/buyenergy/");
				// After the first buy, the next one costs 60 while only 20 gems remain, so the
				// second click ends before any request.
				Assert.Equal(60, GameMaster.World.Config.GetEnergyBuyPrice());
				Assert.Equal(20, GameMaster.Hero.Stats.Money.Premium);
			}
		}

		[Fact]
		public void EventMilestones_OnlyATierTheScoreReachesIsCollected()
		{
			using (var session = Start())
			{
				var miniEvent = GameMaster.World.MiniEvents.Get(4);
				var tiers = miniEvent.GetMilestones().Select(t => new MiniEventMilestone(t, GameMaster.World.HeroMiniEvents.Get(4))).ToList();
				// The score reaches the first tier but not the second.
				Assert.Equal(new[] { true, false }, tiers.Select(t => t.CanBeClaimed()));

				tiers[0].Claim(tiers[0].Index);
				// The request's tier is Index + 1, so the first tier (Index 0) is sent as "1", as
				// checked below.
				session.Send(new CollectMiniEventMilestoneRequest(tiers[0].Index + 1, tiers[0].ID));

				var sent = session.Server.Requests.Last(r => r.Path == "events/collectmilestone/");
				Assert.Equal("1", sent.Fields["tier"]);
				Assert.Equal("4", sent.Fields["mini_event"]);
				Assert.Equal(1750, GameMaster.Hero.Stats.Money.Basic);
				// The milestone is rebuilt from fresh world data, so the claim must have reached
				// the stored hero event.
				var after = new MiniEventMilestone(miniEvent.GetMilestones()[0], GameMaster.World.HeroMiniEvents.Get(4));
				Assert.True(after.IsClaimed);
				Assert.False(after.CanBeClaimed());
			}
		}

		[Fact]
		public void StorePurchase_WithoutAGooglePlayReceipt_IsNotSentForVerification()
		{
			using (var session = Start())
			{
				var bought = new List<object>();
				GameMaster.Events.AddDelegate(GameEventType.ProductPurchased, e => bought.Add(e.Parameter));
				GameMaster.Store.BuyProduct(Store.ProductType.Gems1, 7);

				UnityPurchasing.PurchaseForTest("com.tornelia.questland.gems_1", "GPA.0002", "{\"Store\":\"GooglePlay\"}");
				GameSession.RunUntil(() => false, 0.3);

				// The purchase never reaches verification, raises no ProductPurchased event and
				// leaves gems at 40.
				Assert.DoesNotContain(session.Server.Requests, r => r.Path.StartsWith("payments/"));
				Assert.Empty(bought);
				Assert.Equal(40, GameMaster.Hero.Stats.Money.Premium);
			}
		}

		[Fact]
		public void ChestTenOpenings_RefusedByTheServer_LeaveTheWorldAndReloadTheGame()
		{
			using (var session = Start())
			{
				var drawn = false;
				GameMaster.Events.AddDelegate(GameEventType.ChestRewardReady, e => drawn = true);
				var request = session.Send(new ChestShopBuy10Request(31));
				// The refusal triggers a reload, and the checks below show it charged nothing and
				// drew no reward.
				GameSession.WaitFor("the reload", () => NetworkManager.IsReloading);

				Assert.False(request.IsSucces());
				Assert.Equal("31", session.Server.Requests.Last(r => r.Path == "chestshop/buy10/").Fields["chestID"]);
				Assert.Equal(40, GameMaster.Hero.Stats.Money.Premium);
				Assert.False(drawn);
				Assert.True(NetworkManager.IsReloading);
			}
		}
	}
}
