using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>
	/// The hero screen's pages of orbs, items, parts and pets, each reached by its tab's button and by
	/// a place or a feature that leads to it, listing the hero's items of its kind.
	/// </summary>
	public class HeroPagesTests
	{
		// The player's tap: an item icon's press and release, or a button loader's button's.
		internal static void Tap(Component on)
		{
			var data = new PointerEventData(EventSystem.current);
			var target = on is QLItemIcon ? on.GetComponentInChildren<QLItemIconPointerHandler>().gameObject : on.GetComponentInChildren<QLButton>().gameObject;
			ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
		}

		// The icon a slot of a page's grid shows its item with (a part's slot also shows its set's icon).
		private static QLItemIcon Icon(Component slot)
		{
			return (slot is NewPartsInventoryPanelSlot ? HeroWorld.Get<RectTransform>(slot, "_itemIconParent") : slot.transform).GetComponentInChildren<QLItemIcon>();
		}

		// The ids of the items the slots of a page's grid show, in order.
		private static List<long> Shown(Component page, string grid)
		{
			return HeroWorld.Get<QLLoopGrid>(page, grid).GetCreatedBehaviours().Where(s => s.gameObject.activeSelf).Select(s => Icon(s).Item.ID).ToList();
		}

		// The icon of the slot of a page's grid that shows the item.
		private static QLItemIcon IconOf(Component page, long item)
		{
			return HeroWorld.Get<QLLoopGrid>(page, "_grid").GetCreatedBehaviours().Select(Icon).Single(i => i.Item.ID == item);
		}

		// The screen's inventory page of that type.
		private static QLInventoryPanelBehaviour Page(QLMainHeroPanelBehaviour panel, InventoryType type)
		{
			return panel.GetComponentsInChildren<QLInventoryPanelBehaviour>(true).Single(p => HeroWorld.Get<InventoryType>(p, "_type") == type);
		}

		// The hero screen shown by a place or a feature, on the tab that it leads to.
		private static QLMainHeroPanelBehaviour Visit(System.Action visit, QLMainHeroPanelBehaviour.HeroPanelTabs tab)
		{
			HeroWorld.LeaveScreen();
			visit();
			QLMainHeroPanelBehaviour panel = null;
			GameSession.WaitFor("the hero screen on its tab " + tab, () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.MainHero && !GameMaster.Switcher.DuringTransition()
				&& (panel = Object.FindObjectsOfType<QLMainHeroPanelBehaviour>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null && panel.CurrentTab == tab);
			return panel;
		}

		[Fact]
		public void EachPageListsItsItemsFromItsTabAndFromThePlaceThatLeadsToIt()
		{
			GameplaySettings.TestDots.Set(true);
			var thrown = new List<string>();
			Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
			try
			{
				using (HeroWorld.Start())
				{
					Application.logMessageReceived += log;
					// The orbs, from the orbs' feature: the loose orb, and the orb docked in the helm when the
					// docked ones are shown too. A tap on an orb opens its details.
					GameplaySettings.ShowEquippedOrbsInventory.Set(true);
					var panel = Visit(() => GameMaster.Switcher.GoToFeature(FeatureType.Orbs), QLMainHeroPanelBehaviour.HeroPanelTabs.Orbs);
					// The tab menu's buttons: gear, orbs, items, parts, pets.
					var buttons = HeroWorld.Get<TabMenuBehaviour>(panel, "_tabMenu").GetComponentsInChildren<QLButtonLoader>();
					var orbs = Page(panel, InventoryType.Glyphs);
					GameSession.WaitFor("the orbs", () => Shown(orbs, "_grid").Count == 2);
					Assert.Equal(new long[] { 9011, 9012 }, Shown(orbs, "_grid").OrderBy(id => id));
					Tap(IconOf(orbs, 9011));
					GameSession.WaitFor("the orb's details", () => PopupManager.Instance.IsPopupVisible(PopupType.Glyph));
					PopupManager.Instance.Clear(true, true);
					EngineLoop.RunFrame();

					// The items, from their tab's button: the hero's usable items; a tap opens the use popup.
					Tap(buttons[2]);
					Assert.Equal(QLMainHeroPanelBehaviour.HeroPanelTabs.Items, panel.CurrentTab);
					var items = Page(panel, InventoryType.Items);
					GameSession.WaitFor("the items", () => Shown(items, "_grid").Count == 3);
					Assert.Equal(new long[] { 9006, 9010, 9013 }, Shown(items, "_grid").OrderBy(id => id));
					Tap(IconOf(items, 9013));
					GameSession.WaitFor("the use popup", () => PopupManager.Instance.IsPopupVisible(PopupType.BuyUsableItem));
					PopupManager.Instance.Clear(true, true);
					EngineLoop.RunFrame();

					// The parts, from their tab's button: all parts, the merge-ready blade's first; the main
					// hand's tab holds the blade's part, the head's the helm's.
					Tap(buttons[3]);
					Assert.Equal(QLMainHeroPanelBehaviour.HeroPanelTabs.Schemes, panel.CurrentTab);
					var parts = panel.GetComponentInChildren<QLNewPartsInventoryPanelBehaviour>();
					GameSession.WaitFor("the parts", () => Shown(parts, "_grid").SequenceEqual(new long[] { 9014, 9015 }));
					var slotTabs = HeroWorld.Get<System.Collections.IList>(HeroWorld.Get<TabMenuBehaviour>(parts, "_tabMenu"), "_setups");
					foreach (var (tab, listed) in new[] { (1, new long[] { 9014 }), (3, new long[] { 9015 }), (0, new long[] { 9014, 9015 }) })
					{
						HeroWorld.Get<UnityEngine.UI.Button>(slotTabs[tab], "Button").onClick.Invoke();
						GameSession.WaitFor("the parts of tab " + tab, () => Shown(parts, "_grid").SequenceEqual(listed));
					}

					// The pets, from their tab's button, shown with the test dots: the hero's four pets, the fox
					// first in the first setup.
					Tap(buttons[4]);
					Assert.Equal(QLMainHeroPanelBehaviour.HeroPanelTabs.Pets, panel.CurrentTab);
					var pets = panel.GetComponentInChildren<QLPetsInventoryBehaviour>();
					GameSession.WaitFor("the pets", () => Shown(pets, "_gridWithPets").Count == 4);
					Assert.Equal(new long[] { 9008, 9009, 9016, 9017 }, Shown(pets, "_gridWithPets").OrderBy(id => id));
					Assert.Equal("Ash Fox", HeroWorld.Get<TMPro.TextMeshProUGUI>(HeroWorld.Get<QLEquippedPetSlotBehaviour[]>(pets, "_equipedEquippedPets")[0], "_petNameLabel").text);

					// The orbs' tab's button; the items', parts', pets' and second collection's places and features.
					Tap(buttons[1]);
					Assert.Equal(QLMainHeroPanelBehaviour.HeroPanelTabs.Orbs, panel.CurrentTab);
					Visit(() => GameMaster.Switcher.GoToPlace(Place.HeroItemsStew), QLMainHeroPanelBehaviour.HeroPanelTabs.Items);
					Visit(() => GameMaster.Switcher.GoToPlace(Place.HeroParts), QLMainHeroPanelBehaviour.HeroPanelTabs.Schemes);
					panel = Visit(() => GameMaster.Switcher.GoToFeature(FeatureType.Pets), QLMainHeroPanelBehaviour.HeroPanelTabs.Pets);
					Assert.True(panel.GetComponentInChildren<QLPetsInventoryBehaviour>().gameObject.activeInHierarchy);
					panel = Visit(() => GameMaster.Switcher.GoToFeature(FeatureType.Collection2), QLMainHeroPanelBehaviour.HeroPanelTabs.Collections2);
					Assert.Contains(panel.GetComponentsInChildren<QLCollectionsPanelBehaviour>(), p => HeroWorld.Get<CollectionsType>(p, "_collectionType") == CollectionsType.Collection2);
					HeroWorld.LeaveScreen();
					Assert.Empty(thrown);
				}
			}
			finally
			{
				Application.logMessageReceived -= log;
				GameplaySettings.TestDots.Set(false);
				GameplaySettings.ShowEquippedOrbsInventory.Set(false);
			}
		}
	}
}
