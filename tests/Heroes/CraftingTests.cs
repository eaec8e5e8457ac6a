/*
 * Covers a reforge from request to keep: OnClickReforge sends crafting/reforge/ for the first worn
 * item, and the answer shows the keep-or-discard tab. OnClickYesButton then sends
 * crafting/reforgeaccept/ and hides the tab again. A second test checks that an extract recipe not
 * yet paid up sends no request. Each request is awaited first, then the network going idle, so its
 * answer is applied before anything is read.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>Reforging in the forge's reforge screen, extracting and merging by their recipes.</summary>
	public class CraftingTests
	{
		[Fact]
		public void TheReforgeScreenPaysATryShowsKeepOrDiscardAndKeepingChangesTheItem()
		{
			using (var session = HeroWorld.Start())
			{
				var panel = HeroWorld.ShowScreen<QLReforgePanelBehaviour>(SceneSwitcher.GameplayScreen.Reforge);

				panel.OnClickReforge();
				// The request is awaited first, then the network going idle, so the answer has
				// been applied before anything is read.
				GameSession.WaitFor("the crafting/reforge/ request", () => session.Server.Requests.Any(r => r.Path == "crafting/reforge/"));
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());
				var reforge = session.Server.Requests.Single(r => r.Path == "crafting/reforge/");
				// The first worn item (the helm, 5 reforge points), one attempt for gold.
				Assert.Equal("9001", reforge.Fields["itemID"]);
				// premium "0" means the attempt is paid in gold, not gems.
				Assert.Equal("0", reforge.Fields["premium"]);
				Assert.Equal("1", reforge.Fields["attempts"]);
				Assert.Equal(15, GameMaster.World.Items.GetItem(9010).Amount);
				Assert.Equal(1150, GameMaster.Hero.Stats.Money.Basic);

				// The result heard: the keep-or-discard tab shown.
				Assert.True(HeroWorld.Get<Animator>(panel, "_acceptTabAnimator").GetBool("IsVisible"));

				panel.OnClickYesButton();
				GameSession.WaitFor("the crafting/reforgeaccept/ request", () => session.Server.Requests.Any(r => r.Path == "crafting/reforgeaccept/"));
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());
				Assert.Equal("9001", session.Server.Requests.Single(r => r.Path == "crafting/reforgeaccept/").Fields["itemID"]);
				// Keeping the result hides the tab again.
				Assert.False(HeroWorld.Get<Animator>(panel, "_acceptTabAnimator").GetBool("IsVisible"));
				// Defence 14.7 from level and boost, plus the 3 the reforge gave.
				Assert.Equal(18f, GameMaster.World.Items.GetItem(9001).GetStat(GearItem.StatType.Defence));
				HeroWorld.LeaveScreen();
			}
		}

		[Fact]
		public void AnExtractNotPaidUpIsRefusedOnTheSpot()
		{
			using (var session = HeroWorld.Start())
			{
				var recipe = GameMaster.World.ExtractRecipes.Get(71, false);
				// A precondition: the recipe has not been paid up to its price.
				Assert.True(recipe.Paid < recipe.Price);
				recipe.Craft();
				EngineLoop.RunFrame();
				Assert.DoesNotContain(session.Server.Requests, r => r.Path == "crafting/extract/");
			}
		}
	}
}
