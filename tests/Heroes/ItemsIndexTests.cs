using System.Collections.Generic;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The items index screen, opened from the world screen, and its tabs; the hero's Emberblade
	/// is in the index (its template's "si").</summary>
	public class ItemsIndexTests
	{
		[Fact]
		public void TheItemsIndexOpensOnTheGearTabAndChangesToTheOrbsTab()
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
				Assert.Equal("1/1", HeroWorld.Get<TMPro.TextMeshProUGUI>(gear, "_countLabel").text);
				var frame = Assert.IsType<QLIndexItemFrame>(Assert.Single(HeroWorld.Get<QLLoopGrid>(gear, "_grid").GetCreatedBehaviours()));
				Assert.Equal(2003u, frame.ItemIcon.Item.TemplateID);
				Assert.True(HeroWorld.Get<UnityEngine.UI.Image>(frame, "_imageActive").gameObject.activeSelf);

				// The orbs tab's button.
				index.OpenOrbsIndexTab();
				EngineLoop.RunFrame();
				Application.logMessageReceived -= log;

				Assert.Empty(thrown);
				Assert.Equal(new[] { false, true, false }, System.Linq.Enumerable.Select(tabs, t => t.activeSelf));
				Assert.Equal(1, HeroWorld.Get<ScrollRectSnap>(index, "_snap").GetCurrentIndex());
				var grid = HeroWorld.Get<QLItemsIndexGrid>(panels[1], "_currentGrid");
				Assert.Equal(ItemsIndexType.Orbs, grid.CurrentData.IndexType);
				Assert.Equal(GearItem.StatType.Health, grid.CurrentData.OrbSlot);
				HeroWorld.LeaveScreen();
			}
		}
	}
}
