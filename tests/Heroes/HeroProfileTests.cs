using Questland;
using TMPro;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>Job 1: the hero panel and the stats the game computes from the gear worn.</summary>
	public class HeroProfileTests
	{
		[Fact]
		public void HeroPanelShowsTheHeroAndGearStatsComeFromTemplateLevelAndBoost()
		{
			using (HeroWorld.Start())
			{
				var panel = Prefabs.Create(typeof(QLHeroPanelBehaviour));
				panel.SetActive(true);
				EngineLoop.RunFrame();

				Assert.Equal("Aldra", panel.transform.Find("_heroNameLabel").GetComponent<TextMeshProUGUI>().text);
				Assert.Equal("987", panel.transform.Find("_powerValue").GetComponent<TextMeshProUGUI>().text);

				// The helm: defence 10 + 2 a level at level 3, boosted once at 5 %: 14 * 1.05 = 14.7.
				var helm = GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.Head);
				Assert.Equal(9001, helm.ID);
				Assert.Equal(15f, helm.GetStat(GearItem.StatType.Defence));
				var vest = GameMaster.Hero.Gear.GetAllEquippedItems()[GearItem.EquipSlot.Chest];
				// The vest: health 50 + 5 a level at level 14, and its active set bonus (+10 % with the helm worn).
				Assert.Equal(127f, vest.GetStat(GearItem.StatType.Health));
				Object.Destroy(panel);
			}
		}
	}
}
