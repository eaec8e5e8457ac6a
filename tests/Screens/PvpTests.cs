using System.Linq;
using Network.Tests;
using Questland;
using Xunit;

namespace Screens.Tests
{
	public class PvpTests
	{
		[Fact]
		public void TheWinStreak_ListsItsEnemies_FightsOne_AndClaimsTheTierReached()
		{
			using (var session = ScreensWorld.Start())
			{
				var panel = ScreensWorld.Screen<QLPvpWinstreakPanelBehaviour>(SceneSwitcher.GameplayScreen.PvpWinstreakScreen,
					() => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.PvpWinstreakScreen));
				Assert.NotNull(ScreensWorld.Sent(session, "pvp/getwinstreakenemies/"));
				Assert.True(GameSession.RunUntil(() => Enemies(panel).Length == 2));
				Assert.Equal("Aska\nLevel: 14", Enemies(panel)[0]);

				panel.OnClickFight(1);
				Assert.Equal("902", ScreensWorld.Sent(session, "pvp/winstreakfight/").Fields["hero2_id"]);
				Assert.True(GameSession.RunUntil(() => ScreensWorld.Text(panel, "_winstreakLabel") == "3"));
				Assert.Equal("Orm\nLevel: 12", Enemies(panel)[0]);

				// the streak of 3 reached the first tier
				panel.OnClickClaimReward();
				Assert.Equal("1", ScreensWorld.Sent(session, "pvp/getwinstreakreward/").Fields["reward_no"]);
				Assert.True(GameSession.RunUntil(() => GameMaster.Hero.Stats.Money.Basic == 1550));
			}
		}

		private static string[] Enemies(QLPvpWinstreakPanelBehaviour panel)
		{
			return panel.GetComponentsInChildren<QLPvpOpponentSlot>().Where(s => s.gameObject.activeInHierarchy)
				.Select(s => ScreensWorld.Text(s, "_name")).ToArray();
		}

		/// <summary>
		/// The arena battle's end shows the defeat screen; with no win streak fight behind it, going
		/// on leads to the arena.
		/// </summary>
		[Fact]
		public void TheArenaBattlesDefeatScreen_ShowsTheDefeat_AndGoesOnToTheArena()
		{
			using (ScreensWorld.Start())
			{
				var defeat = ScreensWorld.Screen<QLPvpBattleResultPanelBehaviour>(SceneSwitcher.GameplayScreen.PvpDefeatScreen,
					() => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.PvpDefeatScreen));
				Assert.Equal("Defeat", ScreensWorld.Text(defeat, "_resultLabel"));

				ScreensWorld.Screen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League, defeat.OnClickContinue);
			}
		}
	}
}
