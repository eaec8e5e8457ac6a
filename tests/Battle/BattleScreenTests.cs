using System;
using System.Linq;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace GameTests.Battle
{
	[Collection("Battle flow")]
	public class BattleScreenTests
	{
		private readonly ITestOutputHelper _out;
		public BattleScreenTests(ITestOutputHelper o) { _out = o; }

		[Fact]
		public void Explore()
		{
			using (var session = new GameSession("Battle/data"))
			{
				GameplaySettings.TestDots.Set(true);
				GameplaySettings.AutoBattle.Set(BattleAttackMode.FullAuto);
				session.Send(new ClientInitRequest());
				if (QLHelpshiftBehaviour.Instance == null)
					new GameObject("QLHelpshiftBehaviour").AddComponent<QLHelpshiftBehaviour>();
				BattleHud.Register();
				GameMaster.Hero.Activity.ScheduledBattle = new HeroActivity.ScheduledBattleInfo
				{
					LocationID = 7, StageNumber = 1, Mode = BattleMode.Normal, Difficulty = BattleDifficulty.Normal
				};
				GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition());
				GameMaster.Switcher.ShowQuestBattleScreen();
				GameSession.RunUntil(() => { BattleHud.CameraPathFrame(); return false; }, 10);
				_out.WriteLine("screen " + GameMaster.Switcher.CurrentScreen);
				_out.WriteLine("requests " + string.Join(",", session.Server.Requests.Select(r => r.Path)));
				_out.WriteLine("told " + string.Join(",", BattleHud.Told));
			}
		}
	}
}
