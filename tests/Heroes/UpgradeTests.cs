/*
 * Exercises the item boost and upgrade popups end to end. Each test starts a hero world with
 * HeroWorld.Start, opens a popup through PopupManager and presses its button as a player would. It
 * then polls with GameSession.WaitFor until the session's server has recorded the request and no
 * request is still in progress. The assertions read the sent form fields, the items held in
 * GameMaster.World.Items, and private popup fields fetched through HeroWorld.Get or
 * HeroWorld.Text. Every test clears PopupManager before its world is disposed.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>Boosting an item with a duplicate in the boost popup, and upgrading it with essence in the upgrade popup.</summary>
	public class UpgradeTests
	{
		/// <summary>
		/// Asks PopupManager for the boost popup on the item, then polls until a
		/// QLItemBoostPopupBehaviour exists in the scene. The assignment inside the lambda keeps
		/// the instance that was found, so it can be returned. Unlike OpenUpgrade, it does not
		/// check that the popup is active.
		/// </summary>
		static QLItemBoostPopupBehaviour OpenBoost(long itemId)
		{
			PopupManager.Instance.ShowPopup(PopupType.ItemBoost, itemId);
			QLItemBoostPopupBehaviour popup = null;
			GameSession.WaitFor("the boost popup", () => (popup = Object.FindObjectOfType<QLItemBoostPopupBehaviour>()) != null);
			return popup;
		}

		[Fact]
		public void BoostingPaysWithTheDuplicateAndMakesTheItemStronger()
		{
			using (var session = HeroWorld.Start())
			{
				// Item 9003 is the one boosted, and the assertions below show that 9004 is the
				// duplicate taken as payment.
				var popup = OpenBoost(9003);
				popup.OnClickBoost();
				// There are two waits. The first lasts until the request is recorded, and the
				// second until the network has nothing in progress, so the answer is applied to
				// the world before anything is asserted.
				GameSession.WaitFor("the crafting/boost/ request", () => session.Server.Requests.Any(r => r.Path == "crafting/boost/"));
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());

				var boost = session.Server.Requests.Single(r => r.Path == "crafting/boost/");
				Assert.Equal("9003", boost.Fields["itemID"]);
				Assert.Equal("9004", boost.Fields["items"]);
				// The duplicate is used up: after the answer, the world no longer holds item 9004.
				Assert.Null(GameMaster.World.Items.GetItem(9004));
				var blade = GameMaster.World.Items.GetItem(9003);
				Assert.Equal(1, blade.BoostLevel);
				// Attack 40, boosted once at 5 %.
				Assert.Equal(42f, blade.GetStat(GearItem.StatType.Attack));
				PopupManager.Instance.Clear(true, true);
			}
		}

		[Fact]
		public void WithoutADuplicateTheBoostSendsNothing()
		{
			using (var session = HeroWorld.Start())
			{
				// Item 9002 has no duplicate, so pressing boost has to stop in the client.
				var popup = OpenBoost(9002);
				popup.OnClickBoost();
				// One frame is run instead of a wait, since there is no request to wait for; a
				// request sent during that frame would appear in Requests.
				EngineLoop.RunFrame();

				Assert.DoesNotContain(session.Server.Requests, r => r.Path == "crafting/boost/");
				Assert.Equal(0, GameMaster.World.Items.GetItem(9002).BoostLevel);
				PopupManager.Instance.Clear(true, true);
			}
		}

		// A spare Rusty Helm boosted up to its quality's limit (common: twice): the boost popup's
		// current defence is the boosted one, as the helm's own.
		[Fact]
		public void AtItsBoostLimitTheBoostPopupShowsTheBoostedStat()
		{
			// Loads the Heroes/data answers with client/init edited. The items_list entry whose
			// "a" array starts with 9005 gets 2 written into its "wear" array at index 2, and the
			// world then starts from this data.
			var data = GameSession.DataWith("Heroes/data", "client/init", init =>
				init["items_list"].AsArray().Single(i => (long)i["a"][0] == 9005)["wear"][2] = 2);
			using (HeroWorld.Start(data))
			{
				var popup = OpenBoost(9005);

				// Defence 10, boosted twice at 5 %.
				Assert.Equal(11f, GameMaster.World.Items.GetItem(9005).GetStat(GearItem.StatType.Defence));
				// _currentStats is a private list of labels read through HeroWorld.Get, and index
				// 2 is the one compared with the helm's defence. It must show 11, the boosted
				// value, not the base 10.
				Assert.Equal("+11", HeroWorld.Get<System.Collections.Generic.List<TMPro.TextMeshProUGUI>>(popup, "_currentStats")[2].text);
				PopupManager.Instance.Clear(true, true);
			}
		}

		/// <summary>Opens the upgrade popup on the item (0: the caller already asked for it) and returns it once shown.</summary>
		static QLItemUpgradePopupBehaviour OpenUpgrade(long itemId)
		{
			// The wait also requires the popup to be active in the hierarchy, so an inactive
			// instance found by FindObjectOfType is not returned.
			if (itemId != 0)
				PopupManager.Instance.ShowPopup(PopupType.ItemUpgrade, itemId);
			QLItemUpgradePopupBehaviour popup = null;
			GameSession.WaitFor("the upgrade popup", () => (popup = Object.FindObjectOfType<QLItemUpgradePopupBehaviour>()) != null && popup.gameObject.activeInHierarchy);
			return popup;
		}

		[Fact]
		public void TheUpgradePopupCountsTheCostAndPaysTheLevelsEssence()
		{
			using (var session = HeroWorld.Start())
			{
				var popup = OpenUpgrade(9003);
				// Level 1 to 2 costs 150 essence of 2000.
				Assert.Equal("150", HeroWorld.Text(popup.gameObject, "_etherniumCost"));
				// _etherniumAmount shows the essence held, which is item 9006 below, so paying 150
				// takes 2000 to 1850.
				Assert.Equal("2000", HeroWorld.Text(popup.gameObject, "_etherniumAmount"));

				popup.OnClickUpgrade();
				GameSession.WaitFor("the crafting/upgrade/ request", () => session.Server.Requests.Any(r => r.Path == "crafting/upgrade/"));
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());
				// The upgrade animation's end (an event of its art) shows the item as it is now.
				popup.gameObject.SendMessage("AnimationEnd", null, SendMessageOptions.DontRequireReceiver);

				var upgrade = session.Server.Requests.Single(r => r.Path == "crafting/upgrade/");
				Assert.Equal("9003", upgrade.Fields["itemID"]);
				Assert.Equal("0", upgrade.Fields["mode"]);
				// Item 9006 holds the essence: 2000 - 150 = 1850.
				Assert.Equal(1850, GameMaster.World.Items.GetItem(9006).Amount);
				Assert.Equal(2, GameMaster.World.Items.GetItem(9003).Level);
				Assert.Equal(44f, GameMaster.World.Items.GetItem(9003).GetStat(GearItem.StatType.Attack));
				// The label is checked after AnimationEnd has been sent, so it reflects the
				// refreshed popup.
				Assert.Equal("1850", HeroWorld.Text(popup.gameObject, "_etherniumAmount"));
				PopupManager.Instance.Clear(true, true);
			}
		}

		// The blade's details, opened as a tap on it does: its page's upgrade opens the upgrade popup,
		// and after the upgrade the page refreshes without a throw and its bonus shows the blade's set.
		[Fact]
		public void AfterAnUpgradeTheDetailsPageShowsTheItemsBonuses()
		{
			using (var session = HeroWorld.Start())
			{
				// Every exception Unity logs while the page refreshes is collected here. The
				// handler is removed before the asserts run.
				var thrown = new System.Collections.Generic.List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				// Opens the details through the item's own ShowPopup, as a tap on the item does.
				GameMaster.World.Items.GetItem(9003).ShowPopup();
				QLItemDetailsBehaviour page = null;
				// Takes the first details page that is active in the hierarchy.
				GameSession.WaitFor("the item's details", () => (page = Object.FindObjectsOfType<QLItemDetailsBehaviour>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);
				page.OnClickUpgrade();
				var popup = OpenUpgrade(0);
				popup.OnClickUpgrade();
				GameSession.WaitFor("the crafting/upgrade/ request", () => session.Server.Requests.Any(r => r.Path == "crafting/upgrade/"));
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());
				popup.gameObject.SendMessage("AnimationEnd", null, SendMessageOptions.DontRequireReceiver);
				// One more frame lets the page refresh after the animation end, before the handler
				// stops collecting exceptions.
				EngineLoop.RunFrame();
				Application.logMessageReceived -= log;

				Assert.Empty(thrown);
				Assert.Equal(2, GameMaster.World.Items.GetItem(9003).Level);
				// The bonus section's private fields are checked: only the first of the three
				// combined-effect previews is shown, it names the blade's set, and its container
				// is fully opaque.
				var bonus = HeroWorld.Get<QLItemBonusBehaviour>(page, "_itemBonusBehaviour");
				var sets = HeroWorld.Get<System.Collections.Generic.List<QLCombineBonusPreviewBehaviour>>(bonus, "_combinedEffects");
				Assert.Equal(new[] { true, false, false }, sets.Select(s => s.gameObject.activeSelf));
				Assert.Contains("EMBER MIGHT", HeroWorld.Text(sets[0].gameObject, "_nameLabel"));
				Assert.Equal(1f, HeroWorld.Get<CanvasGroup>(bonus, "_combinedEffectsContainer").alpha);
				PopupManager.Instance.Clear(true, true);
			}
		}

		// Too little essence: nothing is sent, and the not-enough-resources popup shows the essence
		// (eternium) with its one button, which leads to the forge's smelting.
		[Fact]
		public void WithTooLittleEssenceTheUpgradePopupSendsNothing_AndShowsWhereToGetIt()
		{
			using (var session = HeroWorld.Start())
			{
				// Collects logged exceptions, as in the details test above, across the whole
				// tap-through to the forge.
				var thrown = new System.Collections.Generic.List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				// The vest at level 14 needs 2130 essence; the hero has 2000.
				var popup = OpenUpgrade(9002);
				// Confirms from Equations.GetNextLevelCost itself that the level-14 cost exceeds
				// the 2000 essence held.
				Assert.Equal(2130, Equations.GetNextLevelCost(14));
				popup.OnClickUpgrade();
				EngineLoop.RunFrame();

				// Nothing changes: no request is sent, the vest stays at 14, and item 9006 still
				// holds 2000.
				Assert.DoesNotContain(session.Server.Requests, r => r.Path == "crafting/upgrade/");
				Assert.Equal(14, GameMaster.World.Items.GetItem(9002).Level);
				Assert.Equal(2000, GameMaster.World.Items.GetItem(9006).Amount);

				QLNotEnoughResourcesPopupBehaviour resources = null;
				// Waits both for an active popup object and for PopupManager to report the popup
				// type as visible.
				GameSession.WaitFor("the not enough resources popup", () => (resources = Object.FindObjectsOfType<QLNotEnoughResourcesPopupBehaviour>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null
					&& PopupManager.Instance.IsPopupVisible(PopupType.NotEnoughResourcesPopup));
				// _goEternium is the popup's essence entry, which is shown for this shortage.
				Assert.True(HeroWorld.Get<GameObject>(resources, "_goEternium").activeSelf);
				var buttons = HeroWorld.Get<QLNotEnoughResourcesButtonGroupBehaviour[]>(resources, "_buttons");
				// Of the three button groups, only the first is active.
				Assert.Equal(new[] { true, false, false }, buttons.Select(b => b.gameObject.activeSelf));
				QLButton smelt = null;
				// The QLButton inside the group is polled for until it can be found.
				GameSession.WaitFor("the smelt button", () => (smelt = buttons[0].Button.GetComponentInChildren<QLButton>()) != null);
				// The tap is delivered as a pointer down and then a pointer up on the button,
				// through the current EventSystem.
				var tap = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
				UnityEngine.EventSystems.ExecuteEvents.Execute(smelt.gameObject, tap, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
				UnityEngine.EventSystems.ExecuteEvents.Execute(smelt.gameObject, tap, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
				// The smelt screen counts as reached only once its transition has ended.
				GameSession.WaitFor("the smelt screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.ForgeSmelt && !GameMaster.Switcher.DuringTransition());
				GameSession.WaitFor("the popup to close", () => !PopupManager.Instance.IsPopupVisible(PopupType.NotEnoughResourcesPopup));
				Application.logMessageReceived -= log;
				Assert.Empty(thrown);
				// Leaves the forge screen before the popups are cleared.
				HeroWorld.LeaveScreen();
				PopupManager.Instance.Clear(true, true);
			}
		}
	}
}
