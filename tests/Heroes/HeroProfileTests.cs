using System.Linq;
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

		[Fact]
		public void AnotherHerosProfileShowsTheirStatsAndTheirGearsOwnStats()
		{
			using (var session = HeroWorld.Start())
			{
				Assert.True(session.Send(new UserGetProfileRequest(777)).IsSucces());
				Assert.Equal("777", session.Server.Requests.Find(r => r.Path == "user/getprofile/").Fields["hero_id"]);

				var panel = Layout.Rows(Prefabs.Create(typeof(QLHeroProfileStatsPanel)), typeof(QLHeroProfileStatsPanel), 4);
				panel.SetActive(true);
				panel.GetComponent<QLHeroProfileStatsPanel>().SetContent(777);
				// Health, attack, defence, magic.
				Assert.Equal(new[] { "900", "120", "80", "40" }, Enumerable.Range(0, 4).Select(i => HeroWorld.Text(panel, "_stats" + i)));

				// Their blade: attack 40 + 4 a level at level 3, boosted twice at 5 %: 48 * 1.1.
				var blade = GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(777)[GearItem.EquipSlot.MainHand];
				Assert.Equal(53f, blade.GetStat(GearItem.StatType.Attack));
				Object.Destroy(panel);
			}
		}
	}
}
