using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace GameTests.Battle
{
	[Collection("Battle flow")]
	public class StageInfoTests
	{
		// A stage's info: the press on its stars shows the widget of the stage's star rules, the
		// second and third stars for winning within the stage's turns on its difficulty (the Wolf
		// Den's normal: 6 and 4, the last turn not counted).
		[Fact]
		public void TheStageInfosStarWidgetShowsTheStagesStarRules()
		{
			using (var session = new GameSession("Battle/data/stageinfo"))
			{
				var thrown = new System.Collections.Generic.List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				try
				{
					var info = OpenWolfDenInfo(session);

					info.ShowStarWidget();
					var widget = info.GetComponentInChildren<StarRequirementWidget>();
					Assert.Equal(new[] { "Win the fight", "Win within 5 turns", "Win within 3 turns" },
						new[] { "_starReqText1", "_starReqText2", "_starReqText3" }.Select(t => ((TMPro.TextMeshProUGUI)GameStart.Placeholders.Get(widget, t)).text));
					GameSession.WaitFor("the star widget shown", () => ((CanvasGroup)GameStart.Placeholders.Get(widget, "_canvasGroupr")).alpha == 1f);
					Assert.Empty(thrown);
				}
				finally
				{
					Application.logMessageReceived -= log;
					PopupManager.Instance.CloseAllPopups();
				}
			}
		}

		// A stage won before is fought again until its daily limit: its info's fight button is
		// enabled (the Wolf Den won once, none of its ten today).
		[Fact]
		public void AWonStagesFightButtonIsEnabled()
		{
			var data = GameSession.DataWith("Battle/data/stageinfo", "client/init", init =>
			{
				init["hero_stages"][0]["a"][0] = 1;
				init["hero_stages_new"][0]["a"][0] = 1;
			});
			using (var session = new GameSession(data))
			{
				try
				{
					var info = OpenWolfDenInfo(session);
					var fight = (QLButtonLoader)GameStart.Placeholders.Get(info, "_buttonBattle");
					GameSession.WaitFor("the fight button", () => (bool)GameStart.Placeholders.Get(fight, "_isButtonLoaded"));
					Assert.True(fight.IsEnabled, "the won stage's fight button is disabled");
				}
				finally
				{
					PopupManager.Instance.CloseAllPopups();
				}
			}
		}

		// An event stage's info shows the button that lists the stage's possible rewards.
		[Fact]
		public void AnEventStagesInfoShowsItsPossibleRewardsButton()
		{
			using (var session = new GameSession("Battle/data/stageinfo"))
			{
				try
				{
					var info = OpenWolfDenInfo(session, true);
					Assert.True(((GameObject)GameStart.Placeholders.Get(info, "_possibleRewardsButton")).activeSelf, "the possible rewards button is hidden");
				}
				finally
				{
					PopupManager.Instance.CloseAllPopups();
				}
			}
		}

		// The Wolf Den's first normal stage's info, opened once the hero's data is in.
		private static QLStageSlotBigBehaviour OpenWolfDenInfo(GameSession session, bool isEvent = false)
		{
			session.Send(new ClientCheckStaticDataRequest());
			session.Send(new ClientInitRequest());
			PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, new QLStageListInfoPopup.Config
			{
				LocationID = 7, StageNumber = 1, Difficulty = BattleDifficulty.Normal, IsEvent = isEvent,
			});
			QLStageSlotBigBehaviour info = null;
			GameSession.WaitFor("the stage info popup", () => PopupManager.Instance.IsPopupVisible(PopupType.BattleStageInfo)
				&& (info = Object.FindObjectsOfType<QLStageSlotBigBehaviour>().FirstOrDefault(s => s.gameObject.activeInHierarchy)) != null);
			return info;
		}
	}
}
