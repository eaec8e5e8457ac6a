using System.Collections.Generic;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The items index screen, opened from the world screen, and its tabs; the index holds the
	/// templates marked "si", found among the hero's items and in his index ("hero_index").</summary>
	public class ItemsIndexTests
	{
		[Fact]
		public void TheItemsIndexShowsEachGearAndOrbTabsGridAndLeavesFromTheSetRewards()
		{
			using (HeroWorld.Start())
			{
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				var world = HeroWorld.ShowScreen<QLWorldPanelBehaviour>(SceneSwitcher.GameplayScreen.World);
				world.OnClickOpenItemsIndex();
				var index = HeroWorld.ShowScreen<QLItemsIndexPanelBehaviour>(SceneSwitcher.GameplayScreen.ItemsIndex);
				EngineLoop.RunFrame();
				var tabs = HeroWorld.Get<GameObject[]>(index, "_tabs");
				var panels = HeroWorld.Get<QLGearIndexPanelBehaviour[]>(index, "_indexPanels");
				Assert.True(tabs[0].activeSelf);
				var gear = HeroWorld.Get<QLItemsIndexGrid>(panels[0], "_currentGrid");
				Assert.Equal(GearItem.EquipSlot.MainHand, gear.CurrentData.ItemSlot);
				// The main hand's grid: the discovered Emberblade in a lit frame.
				var frame = Assert.IsType<QLIndexItemFrame>(Assert.Single(HeroWorld.Get<QLLoopGrid>(gear, "_grid").GetCreatedBehaviours()));
				Assert.Equal(2003u, frame.ItemIcon.Item.TemplateID);
				Assert.True(HeroWorld.Get<UnityEngine.UI.Image>(frame, "_imageActive").gameObject.activeSelf);

				// Each gear tab's button, then the orbs tab's and each orb tab's: the index panel's scroll
				// moves to the tab, whose grid shows the items found of its items.
				var shown = new List<string>();
				foreach (var panel in new[] { panels[0], panels[1] })
				{
					if (panel == panels[1])
						index.OpenOrbsIndexTab();
					var datas = HeroWorld.Get<List<ItemsIndexGridData>>(panel, "_gridsDatas");
					for (var i = 0; i < datas.Count; i++)
					{
						panel.GoToCollection(i);
						QLItemsIndexGrid grid = null;
						GameSession.WaitFor("the collection's grid", () => (grid = HeroWorld.Get<QLItemsIndexGrid>(panel, "_currentGrid")).CurrentData == datas[i]);
						Assert.True(grid.gameObject.activeInHierarchy);
						shown.Add(datas[i].GetWearableType() + " " + HeroWorld.Get<TMPro.TextMeshProUGUI>(grid, "_countLabel").text);
					}
				}
				Assert.Equal(new[] { "MainHand 1/1", "OffHand 1/1", "Head 1/1", "Chest 0/0", "Hands 0/0", "Legs 0/0", "Amulet 0/0", "Ring 0/0",
					"Talisman 0/0", "HealthOrb 1/1", "AttackOrb 1/1", "DefenseOrb 0/1" }, shown);

				// The set rewards tab's button, back to the gear and out of the screen.
				index.OpenSetRewardsTab();
				EngineLoop.RunFrame();
				Assert.Equal(new[] { false, false, true }, System.Linq.Enumerable.Select(tabs, t => t.activeSelf));
				index.OpenGearIndexTab();
				EngineLoop.RunFrame();
				Assert.True(tabs[0].activeSelf);
				HeroWorld.LeaveScreen();
				Application.logMessageReceived -= log;
				Assert.Empty(thrown);
				Assert.Equal(SceneSwitcher.GameplayScreen.Empty, GameMaster.Switcher.CurrentScreen);
			}
		}
	}
}
