using System.Linq;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>Equipping from the hero panel, taking off, and swapping a pet; request, answer, world.</summary>
	public class EquipTests
	{
		[Fact]
		public void AnEmptySlotOffersItsItemsAndThePickIsPutOn()
		{
			using (var session = HeroWorld.Start())
			{
				var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero);
				// Selecting the empty main hand slot opens the popup that InventoryTests.Open and
				// Listed then read.
				panel.GetComponentInChildren<QLHeroPanelBehaviour>().EquippedSlotSelected(GearItem.EquipSlot.MainHand);
				var popup = InventoryTests.Open(null);
				Assert.Equal(new long[] { 9003, 9004 }, InventoryTests.Listed(popup).OrderBy(id => id));

				InventoryTests.Tap(popup, 9003);
				// Waiting for both the request and the new power makes sure the answer, not just
				// the request, has been handled.
				Network.Tests.GameSession.WaitFor("the item/puton/ answer", () => session.Server.Requests.Any(r => r.Path == "item/puton/") && GameMaster.Hero.Data.HeroPower == 1100);

				var put = session.Server.Requests.Last(r => r.Path == "item/puton/");
				Assert.Equal("9003", put.Fields["itemID"]);
				// The request sends collectionNO as 1.
				Assert.Equal("1", put.Fields["collectionNO"]);
				Assert.Equal(9003, GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.MainHand).ID);
				Assert.Equal(1100, GameMaster.Hero.Data.HeroPower);
				// The answer updates the blade she already owns: she still has two Emberblades.
				Assert.Equal(2, GameMaster.World.Items.WearableAmount(2003));
				// Open popups are cleared before leaving, so none stays open for the next test.
				PopupManager.Instance.Clear(true, true);
				HeroWorld.LeaveScreen();
			}
		}

		[Fact]
		public void TakingOffSendsTheItemAndEmptiesTheSlot()
		{
			using (var session = HeroWorld.Start())
			{
				// UnEquipItem returns true when something was worn, sends the request, and empties
				// the slot at once.
				Assert.True(GameMaster.Hero.Gear.UnEquipItem(GearItem.EquipSlot.Head));
				Network.Tests.GameSession.WaitFor("the item/takeoff/ request", () => session.Server.Requests.Any(r => r.Path == "item/takeoff/"));

				Assert.Equal("9001", session.Server.Requests.Last(r => r.Path == "item/takeoff/").Fields["itemID"]);
				Assert.Null(GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.Head));
				// Nothing worn at the head: nothing to take off, nothing sent.
				Assert.False(GameMaster.Hero.Gear.UnEquipItem(GearItem.EquipSlot.Head));
			}
		}

		[Fact]
		public void SwappingAPetSendsItsGroupAndTheAnswerChangesTheSetup()
		{
			using (var session = HeroWorld.Start())
			{
				// Pet config 1 is chosen first; it is the group that the swap sends.
				GameMaster.Hero.CurrentPetConfig = 1;
				Assert.Equal(9008, GameMaster.Hero.Gear.GetPetFromSlot(GearItem.EquipSlot.PetOne).ID);

				GameMaster.Hero.PetConfigs.SwapPet(GameMaster.World.Items.GetItem(9009), 1);
				Network.Tests.GameSession.WaitFor("the pet swap", () => GameMaster.Hero.Gear.GetPetFromSlot(GearItem.EquipSlot.PetOne).ID == 9009);

				var swap = session.Server.Requests.Single(r => r.Path == "item/swappet/");
				Assert.Equal("9009", swap.Fields["item_id"]);
				Assert.Equal("1", swap.Fields["group"]);
				Assert.Equal(9009, GameMaster.Hero.Gear.GetPetFromSlot(GearItem.EquipSlot.PetOne).ID);

				// The pet already in its slot: no request.
				GameMaster.Hero.PetConfigs.SwapPet(GameMaster.World.Items.GetItem(9009), 1);
				EngineLoop.RunFrame();
				// Still exactly one swap request: the second call sent nothing.
				Assert.Single(session.Server.Requests, r => r.Path == "item/swappet/");
			}
		}
	}
}
