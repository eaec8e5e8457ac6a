using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The hero panel, another hero's profile popup, and the stats the game computes from the gear worn.</summary>
	public class HeroProfileTests
	{
		[Fact]
		public void HeroPanelShowsTheHeroAndGearStatsComeFromTemplateLevelAndBoost()
		{
			using (HeroWorld.Start())
			{
				var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero).GetComponentInChildren<QLHeroPanelBehaviour>();

				Assert.Equal("Aldra", panel.transform.Find("_heroNameLabel").GetComponent<TextMeshProUGUI>().text);
				Assert.Equal("987", panel.transform.Find("_powerValue").GetComponent<TextMeshProUGUI>().text);

				// The helm: defence 10 + 2 a level at level 3, boosted once at 5 %: 14 * 1.05 = 14.7.
				var helm = GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.Head);
				Assert.Equal(9001, helm.ID);
				Assert.Equal(15f, helm.GetStat(GearItem.StatType.Defence));
				var vest = GameMaster.Hero.Gear.GetAllEquippedItems()[GearItem.EquipSlot.Chest];
				// The vest: health 50 + 5 a level at level 14, and its active set bonus (+10 % with the helm worn).
				Assert.Equal(127f, vest.GetStat(GearItem.StatType.Health));
				HeroWorld.LeaveScreen();
			}
		}

		[Fact]
		public void AnotherHerosProfilePopupShowsTheirStatsLeagueAndButtonsAndCloses()
		{
			using (var session = HeroWorld.Start())
			{
				PopupManager.Instance.ShowPopup(PopupType.HeroProfile, new QLHeroProfilePopupBehaviour.Config { HeroID = 777 });
				QLHeroProfilePopupBehaviour popup = null;
				Assert.True(GameSession.RunUntil(() => (popup = Object.FindObjectOfType<QLHeroProfilePopupBehaviour>()) != null
					&& popup.gameObject.activeInHierarchy && session.Server.Requests.Any(r => r.Path == "pvp/getleaguerankingdata/")));
				GameSession.RunUntil(() => !GameMaster.Network.IsRequestInProgress());
				EngineLoop.RunFrame();

				Assert.Equal("777", session.Server.Requests.Find(r => r.Path == "user/getprofile/").Fields["hero_id"]);
				Assert.Equal("Bren", HeroWorld.Text(popup.gameObject, "_heroName"));
				// Health, attack, defence, magic.
				var stats = HeroWorld.Get<QLHeroProfileStatsPanel>(popup, "_statsObject").gameObject;
				Assert.Equal(new[] { "900", "120", "80", "40" }, Enumerable.Range(0, 4).Select(i => HeroWorld.Text(stats, "_stats" + i)));
				// Past the body: his league's place, the chat with him offered, the loading gone.
				Assert.NotEqual(string.Empty, HeroWorld.Text(popup.gameObject, "_leagueRank"));
				Assert.True(HeroWorld.Get<QLButtonLoader>(popup, "_chatButton").gameObject.activeSelf);
				Assert.False(HeroWorld.Get<GameObject>(popup, "_loading").activeSelf);
				// Their blade: attack 40 + 4 a level at level 3, boosted twice at 5 %: 48 * 1.1.
				var blade = GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(777)[GearItem.EquipSlot.MainHand];
				Assert.Equal(53f, blade.GetStat(GearItem.StatType.Attack));

				popup.Close();
				Assert.True(GameSession.RunUntil(() => !popup.gameObject.activeInHierarchy));
				PopupManager.Instance.Clear(true, true);
			}
		}
	}
}
