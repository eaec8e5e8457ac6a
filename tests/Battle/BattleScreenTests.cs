using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Xunit;

namespace GameTests.Battle
{
	/// <summary>
	/// The battle screen as the switcher opens it: the stage's battle begin request answered from
	/// Battle/data, the screen's flow over the parsed battle, its HUD views wired through the MVC
	/// controllers, the camera path (the art's) reaching each wave.
	/// </summary>
	[Collection("Battle flow")]
	public class BattleScreenTests
	{
		private static List<IAttackModel> Attacks()
		{
			var info = GameMaster.World.CurrentBattleInfo;
			return Enumerable.Range(0, info.GetAttacksCount()).Select(info.GetAttack).ToList();
		}

		[Fact]
		public void TheBattleScreenPlaysTheStageFromItsBeginRequestToItsEndRequest()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.FullAuto);

				GameSession.RunUntil(() => { BattleHud.CameraPathFrame(); return session.Server.Requests.Any(r => r.Path == "battlenew/battleend/"); }, 30);

				var begin = session.Server.Requests.Single(r => r.Path == "battlenew/battlebegin/").Fields;
				Assert.Equal(new[] { "7", "1", "normal" }, new[] { begin["locationID"], begin["stageNO"], begin["difficulty"] });
				Assert.Equal(25, GameMaster.Hero.Stats.Energy);
				var info = GameMaster.World.CurrentBattleInfo;
				Assert.Equal(BattleResultType.Win, info.Result);
				Assert.Equal(info.GetAttacksCount(), BattleHud.Told.Count(t => t[0] != '+' && t[0] != '-'));
				Assert.Equal(new[] { "+2:Stun", "-2:Stun" }, BattleHud.Told.Where(t => t[0] == '+' || t[0] == '-'));
				var end = session.Server.Requests.Single(r => r.Path == "battlenew/battleend/").Fields;
				Assert.Equal("win", end["battleResult"]);
				Assert.Equal(info.Turn.ToString(), end["turnsDone"]);
			}
		}

		[Fact]
		public void WithAutoBattleOffTheScreenAsksThePlayerAndPlaysTheMergedDotOnTheChosenEnemy()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				var asked = new List<BattlePlayerDecisionStartEventParam>();
				GameEventsManager.GameEventDelegate ask = e => asked.Add((BattlePlayerDecisionStartEventParam)e.Parameter);
				GameMaster.Events.AddDelegate(GameEventType.BattlePlayerDecisionStart, ask);
				BattleHud.Open(BattleAttackMode.Manual);

				GameSession.RunUntil(() => { BattleHud.CameraPathFrame(); return asked.Count > 0; }, 30);
				// What the hero's dots board raises once the player merges a melee dot on the wolf.
				var wolf = asked[0].Defenders.Single();
				GameMaster.Events.Rise(GameEventType.BattlePlayerDecisionEnd,
					new BattlePlayerDecisionEndEventParam { Warrior = wolf, DotsMerged = BattleRun.MeleeDot });
				GameSession.RunUntil(() => Attacks().Any(a => a.Type == AttackType.Spell), 30);
				GameMaster.Events.RemoveDelegate(GameEventType.BattlePlayerDecisionStart, ask);
				GameplaySettings.AutoBattle.Set(BattleAttackMode.FullAuto);
				GameMaster.Events.Rise(GameEventType.BattleAutoAttackChanged);

				Assert.Equal(2, wolf.InitialStats.ID);
				var first = Attacks().First(a => a.Type == AttackType.Spell);
				Assert.Equal(1, first.GetAttacker().ID);
				Assert.Equal(150, first.GetDefender(2).HPAfterAttack);
			}
		}
	}
}
