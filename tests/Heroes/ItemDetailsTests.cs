using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The item and orb details opened from the hero screen's pages, on Heroes/data/details.</summary>
	public class ItemDetailsTests
	{
		// The player's drag on a scroll view, that far (on a popup's pages a negative x shows the next page;
		// on a list a positive y moves it up, showing what lies below).
		internal static void Drag(Component view, Vector2 way)
		{
			var data = new PointerEventData(EventSystem.current) { delta = way };
			ExecuteEvents.Execute<IBeginDragHandler>(view.gameObject, data, (h, d) => h.OnBeginDrag((PointerEventData)d));
			ExecuteEvents.Execute<IDragHandler>(view.gameObject, data, (h, d) => h.OnDrag((PointerEventData)d));
			ExecuteEvents.Execute<IEndDragHandler>(view.gameObject, data, (h, d) => h.OnEndDrag((PointerEventData)d));
		}

		// The page of a popup's pages at that place of its view (one page, not pages lying one on
		// another): 0 the page shown, -1 the one left of it, 1 the one right of it.
		internal static MonoBehaviour PageAt(Component popup, int place)
		{
			var view = (RectTransform)HeroWorld.Get<ScrollRectSnap>(popup, "_snap").transform;
			var there = HeroWorld.Get<QLLoopGrid>(popup, "_grid").GetCreatedBehaviours().Where(p => p.gameObject.activeInHierarchy
				&& Mathf.Abs(view.InverseTransformPoint(p.transform.position).x - place * view.rect.width) < 1f).ToList();
			return there.Count == 1 ? there[0] : null;
		}

		// The item and the name the page at that place shows.
		private static (long, string) ItemAt(Component popup, int place)
		{
			var page = PageAt(popup, place);
			return page is QLItemDetailsBehaviour item ? (item.GetItem().ID, HeroWorld.Get<TMPro.TextMeshProUGUI>(item, "_name").text)
				: page is QLOrbPopupBehaviour orb ? (HeroWorld.Get<GearItem>(orb, "_orbItem").ID, HeroWorld.Get<TMPro.TextMeshProUGUI>(orb, "_name").text) : (0, null);
		}

		// The icons of the items an inventory page's grid shows, in order.
		private static List<QLItemIcon> Icons(QLInventoryPanelBehaviour page)
		{
			return HeroWorld.Get<QLLoopGrid>(page, "_grid").GetCreatedBehaviours().Where(s => s.gameObject.activeSelf)
				.Select(s => s.GetComponentInChildren<QLItemIcon>()).Where(i => i != null && i.Item != null).ToList();
		}

		// The gear page's fifth item (of the hero's six unworn gear items, by rarity), the Oak Buckler,
		// opens its details on the page shown, the fourth item's page left of it and the sixth's right of
		// it; a swipe shows the sixth. The orbs page's fourth orb (of five, by rarity), the Stone Orb, opens
		// its card.
		[Fact]
		public void TheFifthGearItemAndTheFourthOrbOpenTheirOwnDetails()
		{
			var errors = new List<string>();
			Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
			using (HeroWorld.Start("Heroes/data/details"))
			{
				Application.logMessageReceived += log;
				try
				{
					var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero);
					panel.SwitchToGear();
					var pages = panel.GetComponentsInChildren<QLInventoryPanelBehaviour>(true);
					var gear = pages.Single(p => HeroWorld.Get<InventoryType>(p, "_type") == InventoryType.Gear);
					GameSession.WaitFor("the gear", () => Icons(gear).Count == 6);
					// The two equal legendary blades first, then one item a rarity: the epic ring, the rare amulet,
					// the uncommon buckler, the common helm.
					Assert.Equal(new long[] { 9003, 9004 }, Icons(gear).Take(2).Select(i => i.Item.ID).OrderBy(id => id));
					Assert.Equal(new long[] { 9121, 9122, 9123, 9005 }, Icons(gear).Skip(2).Select(i => i.Item.ID));
					HeroPagesTests.Tap(Icons(gear)[4]);
					QLItemDetailsPopupBehaviour details = null;
					GameSession.WaitFor("the fifth item's details", () => PopupManager.Instance.IsPopupVisible(PopupType.ItemComaprison)
						&& (details = Object.FindObjectOfType<QLItemDetailsPopupBehaviour>()) != null && ItemAt(details, 0).Item1 == 9123);
					Assert.Equal((9123L, "OAK BUCKLER"), ItemAt(details, 0));
					Assert.Equal((9122L, "JADE AMULET"), ItemAt(details, -1));
					Assert.Equal((9005L, "RUSTY HELM"), ItemAt(details, 1));
					Drag(HeroWorld.Get<ScrollRectSnap>(details, "_snap"), new Vector2(-60, 0));
					GameSession.WaitFor("the sixth item's details", () => ItemAt(details, 0).Item1 == 9005);
					Assert.Equal((9123L, "OAK BUCKLER"), ItemAt(details, -1));
					PopupManager.Instance.Clear(true, true);
					EngineLoop.RunFrame();

					panel.SwitchToOrbs();
					var orbs = pages.Single(p => HeroWorld.Get<InventoryType>(p, "_type") == InventoryType.Glyphs);
					GameSession.WaitFor("the orbs", () => Icons(orbs).Count == 5);
					Assert.Equal(new long[] { 9131, 9132, 9011, 9133, 9134 }, Icons(orbs).Select(i => i.Item.ID));
					HeroPagesTests.Tap(Icons(orbs)[3]);
					QLOrbDetailsBehaviour card = null;
					GameSession.WaitFor("the fourth orb's card", () => PopupManager.Instance.IsPopupVisible(PopupType.Glyph)
						&& (card = Object.FindObjectOfType<QLOrbDetailsBehaviour>()) != null && ItemAt(card, 0).Item1 == 9133);
					Assert.Equal((9133L, "STONE ORB"), ItemAt(card, 0));
					PopupManager.Instance.Clear(true, true);
					EngineLoop.RunFrame();
					Assert.Empty(errors);
				}
				finally
				{
					Application.logMessageReceived -= log;
					HeroWorld.LeaveScreen();
				}
			}
		}
	}
}
