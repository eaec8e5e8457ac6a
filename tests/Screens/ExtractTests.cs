/*
 * Drives the forge's extract screen from opening to merging. With no recipe chosen, extracting
 * opens the recipe list; a tap on a recipe's result icon and the select button store recipe 71.
 * Paying moves the paid count from 1/3 to 3/3, and extracting then yields item 9101. The event's
 * single merge recipe, 61, then merges items 9005 and 9004 and leaves 750 basic money.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Screens.Tests
{
	public class ExtractTests
	{
		[Fact]
		public void TheForgesExtractScreen_ChoosesARecipe_PaysAndExtracts_ThenMerges()
		{
			using (var session = ScreensWorld.Start())
			{
				var forge = ScreensWorld.Screen<QLForgeMainPanelBehaviour>(SceneSwitcher.GameplayScreen.Forge, () => GameMaster.Switcher.ShowForgeScreen());
				var panel = ScreensWorld.Screen<QLExtractPanelBehaviour>(SceneSwitcher.GameplayScreen.Extract, forge.GoToExtract);
				// The recipe name starts empty, the state in which the extract button opens the
				// list.
				Assert.Equal("", ScreensWorld.Text(panel, "_recipeName"));

				// no recipe chosen yet: extracting opens the recipes to choose from
				panel.OnClickExtract();
				GameSession.WaitFor("the recipes", () => ScreensWorld.Active<QLExtractRecipeSlot>() != null);
				// each recipe shows its component's and its result's icons; a tap on the result's picks the recipe
				var slots = Object.FindObjectsOfType<QLExtractRecipeSlot>().Where(s => s.gameObject.activeInHierarchy).ToList();
				Assert.NotEmpty(slots);
				// Every active slot must hold an item in both its component icon and its result
				// icon; the ?. turns a missing icon into a null that the assertion catches.
				foreach (var slot in slots)
					foreach (var place in new[] { "_componentParent", "_resultParent" })
						Assert.NotNull(slot.transform.Find(place).GetComponentInChildren<QLItemIcon>()?.Item);
				// Only the first active slot's result icon is tapped, which picks its recipe
				// before the select button is pressed.
				ScreensWorld.Active<QLExtractRecipeSlot>().transform.Find("_resultParent").GetComponentInChildren<QLItemIcon>().ItemSelected();
				ScreensWorld.Active<QLExtractRecipesPopupBehaviour>().OnClickSelectRecipe();
				// Selecting the recipe sends crafting/storelastrecipe/ with recipeID "71".
				Assert.Equal("71", ScreensWorld.Sent(session, "crafting/storelastrecipe/").Fields["recipeID"]);
				GameSession.WaitFor("the recipes to close", () => ScreensWorld.Active<QLExtractRecipesPopupBehaviour>() == null);
				Assert.Equal("EMBER GUARD", ScreensWorld.Text(panel, "_recipeName"));
				Assert.Equal("1/3", ScreensWorld.Text(panel, "_paidLabel"));

				panel.OnClickPay();
				// One payment is sent with count "1". The label then jumps from 1/3 to 3/3 once
				// the server's answer is applied.
				Assert.Equal("1", ScreensWorld.Sent(session, "crafting/payextract/").Fields["count"]);
				GameSession.WaitFor("the paid count", () => ScreensWorld.Text(panel, "_paidLabel") == "3/3");
				panel.OnClickExtract();
				Assert.Equal("71", ScreensWorld.Sent(session, "crafting/extract/").Fields["recipeID"]);
				GameSession.WaitFor("the extracted item", () => GameMaster.World.Items.GetItem(9101) != null);

				// the event's merge recipe: chosen, merged from the unworn helm and blade
				var recipe = panel.GetComponentsInChildren<QLMergeRecipeButton>().Single();
				recipe.OnClick();
				panel.OnClickMerge();
				var merge = ScreensWorld.Sent(session, "crafting/merge/");
				Assert.Equal("61", merge.Fields["recipeID"]);
				// The items field lists the IDs in the order 9005 then 9004.
				Assert.Equal("9005,9004", merge.Fields["items"]);
				Assert.Equal(750, GameMaster.Hero.Stats.Money.Basic);
			}
		}
	}
}
