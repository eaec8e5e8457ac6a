using System.Collections.Generic;
using System.Linq;
using GameStart;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;
using static Questland.SceneSwitcher;

namespace Screens.Tests
{
	public class AllScreensTests
	{
		/// <summary>
		/// What shows but throws: without the data its caller hands over (a battle its caller set
		/// up, the hero's guild banner, the quest event picked in its slot, a popup's
		/// parameter: a battle's reward, an item, a location's stages, a glyph, a message,
		/// multiplier slots), or without the energy stew's item template; and the not-enough-gems popup, whose milestones read a
		/// top-up sub-event that isn't running.
		/// </summary>
		private static readonly HashSet<object> KnownToThrow = new HashSet<object>
		{
			GameplayScreen.Battle3On3, GameplayScreen.ArenaBattle, GameplayScreen.EventBossBattle,
			GameplayScreen.QuestEventDetails, GameplayScreen.QuestEventRanking,
			PopupType.BattleVictoryAuto, PopupType.ItemComaprison, PopupType.BattleStages, PopupType.BattleStageInfo,
			PopupType.Glyph, PopupType.MailMessage, PopupType.MultiplierLinks, PopupType.BannerEditor,
			PopupType.EnergyPopup, PopupType.NotEnoughGems,
		};

		/// <summary>
		/// Every screen with a panel class shows its panel through the switcher, and the popup
		/// manager opens every popup of its map (but the old event ranking, which has no script);
		/// none of them throws but those known to.
		/// </summary>
		[Fact]
		public void EveryScreenShowsItsPanel_AndEveryPopupOfTheMapOpens()
		{
			using (var session = ScreensWorld.Start())
			{
				// The server's wake-up answer unlocks every feature, with the perks and shops they show.
				Assert.True(session.Send(new ClientWakeUpRequest()).IsSucces());
				var failed = new List<string>();
				var thrown = new List<string>();
				var opened = new List<PopupType>();
				Application.LogCallback log = (message, trace, type) =>
				{
					if (type == LogType.Exception)
						thrown.Add(message + " " + trace.Split('\n').FirstOrDefault(l => l.Contains(" in "))?.Trim());
				};
				GameEventsManager.GameEventDelegate open = e => opened.Add((PopupType)e.Parameter);
				Application.logMessageReceived += log;
				GameMaster.Events.AddDelegate(GameEventType.PopupOpened, open);
				try
				{
					// The guild house is the hero's guild's: without one its academy throws inside a game
					// event, which leaves the events manager rising for good.
					foreach (var panel in Placeholders.ScreenPanels.Where(p => p.Key != GameplayScreen.GuildHouse))
					{
						thrown.Clear();
						GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
						GameMaster.Switcher.ShowScreen(panel.Key);
						var shown = GameSession.RunUntil(() => GameMaster.Switcher.CurrentScreen == panel.Key && GameMaster.Switcher.GetCurrentPanel() != null
							&& GameMaster.Switcher.GetCurrentPanel().gameObject.activeInHierarchy, 30) && GameMaster.Switcher.GetCurrentPanel().GetComponent(panel.Value) != null;
						GameSession.WaitFor("the screen " + panel.Key + "'s switch to end", () => !GameMaster.Switcher.DuringTransition());
						GameMaster.Switcher.ShowScreen(GameplayScreen.Empty);
						GameSession.WaitFor("the empty screen", () => GameMaster.Switcher.CurrentScreen == GameplayScreen.Empty && !GameMaster.Switcher.DuringTransition());
						// What the screen left still asks for (data this server lacks, retried) is dropped, as
						// a reload drops it: its retries would hold the queue and end on a reload alert.
						GameMaster.Network.ClearRequestQueue();
						if (!shown || thrown.Count > 0 && !KnownToThrow.Contains(panel.Key))
							failed.Add(panel.Key + (shown ? " threw: " : " not shown: ") + string.Join(" | ", thrown));
					}
					// Popups open over the world (a level-up waits out battles and the empty screen).
					GameMaster.Switcher.ShowScreen(GameplayScreen.World);
					GameSession.WaitFor("the world", () => GameMaster.Switcher.CurrentScreen == GameplayScreen.World && !GameMaster.Switcher.DuringTransition());
					var popups = Placeholders.PopupMap("LocalPopupAssets").Keys.Concat(Placeholders.PopupMap("PopupAssets").Keys);
					foreach (var type in popups.Where(t => t != PopupType.EventRanking))
					{
						PopupManager.Instance.CleanQueuedPopups();
						PopupManager.Instance.CloseAllPopups();
						GameMaster.Network.ClearRequestQueue();
						thrown.Clear();
						opened.Clear();
						PopupManager.Instance.ShowPopup(type);
						var shown = GameSession.RunUntil(() => opened.Contains(type) || PopupManager.Instance.IsPopupVisible(type), 30);
						if (!shown || thrown.Count > 0 && !KnownToThrow.Contains(type))
							failed.Add(type + (shown ? " threw: " : " not opened: ") + string.Join(" | ", thrown));
					}
				}
				finally
				{
					Application.logMessageReceived -= log;
					GameMaster.Events.RemoveDelegate(GameEventType.PopupOpened, open);
					PopupManager.Instance.CloseAllPopups();
				}
				Assert.True(failed.Count == 0, string.Join("\n", failed));
			}
		}

		/// <summary>
		/// The intro reads as running while it plays only: finished from its skip button, it stays
		/// finished when a scene is loaded after it.
		/// </summary>
		[Fact]
		public void TheIntroReadsAsRunningOnlyWhileItPlays()
		{
			var intro = new GameObject("intro");
			intro.SetActive(false);
			var behaviour = intro.AddComponent<IntroBehaviour>();
			// The intro scene's wiring: its animator, and no sounds.
			var fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			typeof(IntroBehaviour).GetField("_animator", fields).SetValue(behaviour, intro.AddComponent<Animator>());
			typeof(IntroBehaviour).GetField("_audio", fields).SetValue(behaviour, new AudioSource[0]);
			intro.SetActive(true);
			try
			{
				IntroBehaviour.ShowIntro();
				EngineLoop.RunFrame();
				Assert.True(IntroBehaviour.Running);

				behaviour.IntroFinishedFromButton();
				GameSession.WaitFor("the intro's end", () => IntroBehaviour.Finished);
				Assert.False(IntroBehaviour.Running);
				UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("main", UnityEngine.SceneManagement.LoadSceneMode.Additive);

				Assert.False(IntroBehaviour.Running);
			}
			finally
			{
				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("main");
				Object.Destroy(intro);
			}
		}

		/// <summary>
		/// A parallax layer at its default hundred percent moves as far as the main parallax.
		/// </summary>
		[Fact]
		public void AParallaxLayerAtAHundredPercentFollowsTheMainParallax()
		{
			using (ScreensWorld.Start())
			{
				var main = new GameObject("parallax").AddComponent<ParallaxMainBehaviour>();
				var layer = new GameObject("layer").AddComponent<ParallaxChildBehaviour>();
				layer.transform.SetParent(main.transform, false);
				main.transform.position = new Vector3(2f, 0f, 0f);
				EngineLoop.RunFrame();

				Assert.Equal(2f, layer.transform.position.x, 3);
				Object.Destroy(main.gameObject);
			}
		}
	}
}
