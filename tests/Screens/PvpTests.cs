using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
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
				GameSession.WaitFor("the two enemies", () => Enemies(panel).Length == 2);
				Assert.Equal("Aska\nLevel: 14", Enemies(panel)[0]);

				panel.OnClickFight(1);
				Assert.Equal("902", ScreensWorld.Sent(session, "pvp/winstreakfight/").Fields["hero2_id"]);
				GameSession.WaitFor("the win streak of 3", () => ScreensWorld.Text(panel, "_winstreakLabel") == "3");
				Assert.Equal("Orm\nLevel: 12", Enemies(panel)[0]);

				// the streak of 3 reached the first tier
				panel.OnClickClaimReward();
				Assert.Equal("1", ScreensWorld.Sent(session, "pvp/getwinstreakreward/").Fields["reward_no"]);
				GameSession.WaitFor("the reward's gold", () => GameMaster.Hero.Stats.Money.Basic == 1550);
			}
		}

		private static string[] Enemies(QLPvpWinstreakPanelBehaviour panel)
		{
			return panel.GetComponentsInChildren<QLPvpOpponentSlot>().Where(s => s.gameObject.activeInHierarchy)
				.Select(s => ScreensWorld.Text(s, "_name")).ToArray();
		}

		/// <summary>
		/// A league fight started from an opponent's ranking slot on the league screen: the answer's
		/// battle is played on the arena battle screen by the game's battle scripts to its end, which
		/// sends the league fight's end and shows the victory screen against the opponent; going on
		/// leads back to the league.
		/// </summary>
		[Fact]
		public void AnArenaFight_IsPlayedToItsEnd_AndShowsTheVictory()
		{
			using (var session = ScreensWorld.Start())
			{
				var league = ScreensWorld.Screen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League,
					() => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.League));
				// Aldra, second, may fight Aska, first, alone.
				GameSession.WaitFor("the fight slot", () => FightSlots(league).Length == 1);
				ArenaHud.Register();
				// The fight's log compares both heroes without a throw.
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				FightSlots(league)[0].LeagueBeginFight();
				Assert.Equal("0", ScreensWorld.Sent(session, "pvp/leaguefightstart/").Fields["league_place"]);
				GameSession.WaitFor("the arena battle", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.ArenaBattle);
				// The log's hero comparison shows the two heroes' comparers, and no other.
				QLBattleLogHeroComparer comparison = null;
				GameSession.WaitFor("the log's hero comparison", () => (comparison = Resources.FindObjectsOfTypeAll<QLBattleLogHeroComparer>().FirstOrDefault(c => c.transform.parent != null)) != null);
				GameSession.WaitFor("the two heroes' comparers", () => Shown(comparison).Length == 2);

				var victory = ScreensWorld.Screen<QLPvpBattleResultPanelBehaviour>(SceneSwitcher.GameplayScreen.PvpVictoryScreen,
					() => GameSession.WaitFor("the arena battle's end", () => ArenaHud.Frame() && GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.ArenaBattle, 60));
				Assert.Equal("Win", ScreensWorld.Sent(session, "pvp/leaguefightend/").Fields["verify_result"]);
				Assert.Equal("Victory", ScreensWorld.Text(victory, "_resultLabel"));
				Assert.Equal("Aska", ScreensWorld.Text(victory, "_enemyNameLabel"));
				// The opponent fell to the hero's moves, computed by part 001's simulator.
				Assert.False(GameMaster.World.CurrentBattleInfo.GetWarrior(-901).IsAlive);
				Application.logMessageReceived -= log;
				Assert.Empty(thrown);

				ScreensWorld.Screen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League, victory.OnClickContinue);
			}
		}

		/// <summary>
		/// A league fight against a hero whose profile the server does not give back: the arena
		/// battle starts with no body of the enemy, and the end of its presentation throws nothing.
		/// </summary>
		[Fact]
		public void AnArenaFightAgainstAHeroWithNoProfile_StartsWithoutHisBody()
		{
			var data = GameSession.DataWith("Screens/data", "pvp/leaguefightstart", fight => fight["pvp_fight"]["init"]["team2"][0][0]["id"] = -905);
			using (var session = ScreensWorld.Start(data))
			{
				var league = ScreensWorld.Screen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League,
					() => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.League));
				GameSession.WaitFor("the fight slot", () => FightSlots(league).Length == 1);
				ArenaHud.Register();
				FightSlots(league)[0].LeagueBeginFight();
				Assert.Equal("905", ScreensWorld.Sent(session, "user/getprofile/").Fields["hero_id"]);

				// The battle starts, which ends the presentation: its animator hides it, then tells its end.
				GameSession.WaitFor("the presentation's hiding", () => ArenaHud.Frame()
					&& Object.FindObjectOfType<PvpBattlePresentationAndDownloadBehaviour>() is { } shown
					&& shown.GetComponentInChildren<Animator>(true).parameters.Any(p => p.name == "StartGame"));
				ArenaHud.Frame();
				Assert.Equal(SceneSwitcher.GameplayScreen.ArenaBattle, GameMaster.Switcher.CurrentScreen);
				// With the enemy's body missing the fight goes no further; the player leaves it once the
				// skip button, where the hero may skip, has filled (10.5 s) and popped (half a second).
				var skip = (UnityEngine.UI.Button)GameStart.Placeholders.Get(Object.FindObjectOfType<QLBattleGuiSkipBehaviour>(), "_button");
				GameSession.RunUntil(() => ArenaHud.Frame() && skip.interactable, 12);
				GameSession.RunUntil(() => !ArenaHud.Frame(), 1);
				ScreensWorld.Screen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League,
					() => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.League));
			}
		}

		/// <summary>The hero comparers that the comparison shows (each active up to the comparison).</summary>
		private static QLHeroComparisonSingleCharacterBehaviour[] Shown(QLBattleLogHeroComparer comparison)
		{
			return comparison.GetComponentsInChildren<QLHeroComparisonSingleCharacterBehaviour>(true)
				.Where(c => Shows(c.transform, comparison.transform)).ToArray();
		}

		private static bool Shows(Transform part, Transform whole)
		{
			for (; part != whole; part = part.parent)
				if (!part.gameObject.activeSelf)
					return false;
			return true;
		}

		/// <summary>The league's ranking rows showing their fight button.</summary>
		private static QLLeagueRankingSlotBehaviour[] FightSlots(QLLeaguePanelBehaviour league)
		{
			return league.GetComponentsInChildren<QLLeagueRankingSlotBehaviour>()
				.Where(s => s.transform.Find("_buttonFight").gameObject.activeSelf).ToArray();
		}
	}
}
