using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The orbs page's order among orbs of one rarity, on Heroes/data/orbs.</summary>
	public class OrbOrderTests
	{
		// The hero's three rare orbs, reached by the orbs tab's button, list the defence orb, then the
		// attack orb, then the health orb.
		[Fact]
		public void TheOrbsPageListsDefenceThenAttackThenHealth()
		{
			var errors = new List<string>();
			Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
			using (HeroWorld.Start("Heroes/data/orbs"))
			{
				Application.logMessageReceived += log;
				try
				{
					var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero);
					HeroPagesTests.Tap(HeroWorld.Get<TabMenuBehaviour>(panel, "_tabMenu").GetComponentsInChildren<QLButtonLoader>()[1]);
					Assert.Equal(QLMainHeroPanelBehaviour.HeroPanelTabs.Orbs, panel.CurrentTab);
					var orbs = panel.GetComponentsInChildren<QLInventoryPanelBehaviour>(true).Single(p => HeroWorld.Get<InventoryType>(p, "_type") == InventoryType.Glyphs);
					// The page's slots in order; an earlier start's orbs (below 9100) may stand among them.
					var shown = new List<string>();
					GameSession.WaitFor("the orbs", () => (shown = HeroWorld.Get<QLLoopGrid>(orbs, "_grid").GetCreatedBehaviours().Where(s => s.gameObject.activeSelf)
						.Select(s => s.GetComponentInChildren<QLItemIcon>()).Where(i => i != null && i.Item != null && i.Item.ID > 9140).Select(i => i.Item.Name).ToList()).Count == 3);
					Assert.Equal(new[] { "Bulwark Orb", "Fury Orb", "Vital Orb" }, shown);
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
