/*
 * Opens the forge craft screen on the craftchallenge data, opens the first challenge's details,
 * checks the sub-craft slots and the main reward, then opens the second sub-craft. Exceptions
 * logged on the way are collected and must be none. The log handler is removed and the screen left
 * in finally, whatever the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>A craft challenge of the crafting screen, on Heroes/data/craftchallenge.</summary>
	public class CraftChallengeTests
	{
		// The crafting screen's challenge with two sub-crafts: its continue button opens its details,
		// which list the sub-crafts by name with their rewards and show the main reward; a tap on
		// the second sub-craft opens it.
		[Fact]
		public void ACraftChallengesDetailsListItsSubCraftsAndATapOpensOne()
		{
			using (HeroWorld.Start("Heroes/data/craftchallenge"))
			{
				var thrown = new List<string>();
				// Only exceptions are collected here; logged errors do not fail this test.
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				try
				{
					var crafts = HeroWorld.ShowScreen<CraftChallengesMainPanelBehaviour>(SceneSwitcher.GameplayScreen.ForgeCraft);
					ChallengeCraftSlotBehaviour challenge = null;
					// The slot is assigned inside the predicate, so the one found on the last try
					// is the one used after the wait.
					GameSession.WaitFor("the craft challenge", () => (challenge = crafts.GetComponentsInChildren<ChallengeCraftSlotBehaviour>().FirstOrDefault()) != null);
					challenge.OnClickContinueButton();
					ChallengeCraftDetailsPanelBehaviour details = null;
					// The details panel is taken only once the switch has finished, and only while
					// active in the hierarchy, since several instances may exist.
					GameSession.WaitFor("the challenge's details", () => !GameMaster.Switcher.DuringTransition()
						&& (details = Object.FindObjectsOfType<ChallengeCraftDetailsPanelBehaviour>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);

					var slots = HeroWorld.Get<List<SubChallengeCraftSlotBehaviour>>(details, "_slots");
					// The details hold four slots; only the first two, one per sub-craft, are
					// shown.
					Assert.Equal(new[] { true, true, false, false }, slots.Select(s => s.gameObject.activeSelf));
					Assert.Equal(new[] { "Helm Trial", "Blade Trial" }, slots.Take(2).Select(s => HeroWorld.Get<TMPro.TextMeshProUGUI>(s, "_name").text));
					// 2001 and 2003 are the template ids of the two sub-crafts' reward items.
					Assert.Equal(new uint[] { 2001, 2003 }, slots.Take(2).Select(s => s.GetComponentInChildren<QLItemIcon>().Item.TemplateID));
					// The first icon parent holds the main reward, 2005.
					var reward = HeroWorld.Get<List<RectTransform>>(details, "_iconParents")[0];
					Assert.Equal(2005u, reward.GetComponentInChildren<QLItemIcon>().Item.TemplateID);

					slots[1].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
					GameSession.WaitFor("the sub-challenge's details", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.SubCraftChallengeDetails
						&& !GameMaster.Switcher.DuringTransition());
					var opened = HeroWorld.Get<SubChallengeCraft>(GameMaster.Switcher.GetCurrentPanel().GetComponent<SubChallengeCraftPanelBehaviour>(), "_subChallengeCraft");
					// The opened sub-craft is the second, id 2, of challenge 81.
					Assert.Equal((81, 2, "Blade Trial"), (opened.ParentChallengeID, opened.ID, opened.Name));
					Assert.Empty(thrown);
				}
				finally
				{
					Application.logMessageReceived -= log;
					// Leaving the screen here puts the switcher back for the next test, even after
					// a failure.
					HeroWorld.LeaveScreen();
				}
			}
		}
	}
}
