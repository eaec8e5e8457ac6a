using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static GameStart.Placeholders;

namespace GameTests.Shops
{
	/// <summary>A feature's tutorial, started as the player starts it: from the feature unlock popup's learn more.</summary>
	public class FeatureTutorialTests
	{
		// The player's tap: a game button's press and release, or an engine button's click.
		private static void Tap(GameObject target)
		{
			var button = target.GetComponentInChildren<QLButton>();
			var data = new PointerEventData(EventSystem.current);
			if (button == null)
				target.GetComponentInChildren<Button>().OnPointerClick(data);
			else
			{
				ExecuteEvents.Execute(button.gameObject, data, ExecuteEvents.pointerDownHandler);
				ExecuteEvents.Execute(button.gameObject, data, ExecuteEvents.pointerUpHandler);
			}
		}

		// The tavern unlocked: the popup's learn more opens the tavern and its tutorial. Holger's words
		// tapped through, the free stew's and the watch ads' areas each shown until the player taps
		// beside them, the lucky spin's highlighted copy tapped: the spin opens, Holger speaks once
		// more and the tutorial's completion is saved.
		[Fact]
		public void TavernsLearnMore_RunsItsTutorialToTheSpin_WhichSavesItsCompletion()
		{
			var created = GameplaySettings.HeroCreated.Get();
			GameplaySettings.HeroCreated.Set(true);
			GameplaySettings.TutorialVersion.Set(4);
			using (var session = ShopJobsTests.Start())
			{
				var tutorials = QLTutorialManager.Instance;
				var highlighter = Get(tutorials, "_widgetHighlighter");
				var dialogue = (QLNPCDialogue)Get(tutorials, "_npcDialog");
				try
				{
					var popup = ShopJobsTests.Popup<QLFeatureUnlockPopup>(PopupType.FeatureUnlock, FeatureType.Tavern);
					Tap(((Component)Get(popup, "_buttonVisit")).gameObject);
					GameSession.WaitFor("the tavern's tutorial", () => tutorials.IsTutorialActive(TutorialType.Tavern));
					var tutorial = (Tutorial)Get(tutorials, "_tutorial");
					void Talk(SceneSwitcher.GameplayScreen screen)
					{
						var step = tutorial.GetCurrentStep();
						GameSession.WaitFor("the dialogue", () => tutorials.IsNPCVisible());
						Assert.Equal(screen, GameMaster.Switcher.CurrentScreen);
						GameSession.WaitFor("the dialogue to end", () => tutorial.GetCurrentStep() != step || PlayerTaps(dialogue.TestDialog));
					}
					object Highlighted(TutorialElementType type)
					{
						GameSession.WaitFor("the highlighted " + type, () => (Get(highlighter, "_cachedWidget") as Component)?.GetComponent<TutorialElementBehaviour>()?.Type == type);
						return Get(highlighter, "_pulledObject");
					}

					Talk(SceneSwitcher.GameplayScreen.Tavern);
					foreach (var area in new[] { TutorialElementType.TavernFreeStewArea, TutorialElementType.TavernWatchAdsArea })
					{
						Assert.Null(Highlighted(area));
						Tap(((List<Button>)Get(highlighter, "_bgButtons"))[0].gameObject);
					}
					Tap(Assert.IsType<GameObject>(Highlighted(TutorialElementType.TavernSpinButton)));
					GameSession.WaitFor("the spin's dialogue step", () => tutorial.GetCurrentStep()?.Dialogs != null);
					Talk(SceneSwitcher.GameplayScreen.Spin);

					GameSession.WaitFor("the user/settutorialstep/ request", () => session.Server.Requests.Any(r => r.Path == "user/settutorialstep/"));
					Assert.Equal("4096", session.Server.Requests.Single(r => r.Path == "user/settutorialstep/").Fields["step"]);
					Assert.False(tutorials.IsAnyTutorialActive());
					Assert.True(QLTutorialManager.IsTutorialCompleted(TutorialType.Tavern));
				}
				finally
				{
					QLTutorialManager.BreakTutorial();
					PopupManager.Instance.CloseAllPopups();
					GameplaySettings.HeroCreated.Set(created);
				}
			}
		}

		private static bool PlayerTaps(System.Action tap)
		{
			tap();
			return false;
		}
	}
}
