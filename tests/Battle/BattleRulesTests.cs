using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Xunit;

namespace GameTests.Battle
{
	[Collection("Battle flow")]
	public class BattleRulesTests
	{
		private static List<IAttackModel> Attacks(BattleRun run)
		{
			return Enumerable.Range(0, run.Info.GetAttacksCount()).Select(run.Info.GetAttack).ToList();
		}

		[Fact]
		public void TheSecondWaveFightsOnlyOnceTheFirstIsDefeated()
		{
			var run = new BattleRun();
			run.Play();

			var attacks = Attacks(run);
			int wolfKilled = attacks.FindIndex(a => a.GetDefender(2) != null && a.GetDefender(2).HPAfterAttack <= 0);
			int bearFirst = attacks.FindIndex(a => a.GetAttacker().ID == 3 || a.GetDefender(3) != null);
			Assert.True(wolfKilled >= 0 && wolfKilled < bearFirst);
			Assert.All(attacks.Skip(bearFirst), a => Assert.Equal(1, a.Wave));
		}

		[Fact]
		public void ADefeatedWaveIsReportedOnceAndTheFlowMovesToTheNextWave()
		{
			var run = new BattleRun();
			run.Play();

			Assert.Equal(new[] { 1 }, run.WavesReached);
		}

		[Fact]
		public void AStunnedWarriorOnlyWaitsWhileTheStunLasts()
		{
			var hit = new BattleRun().WithFirstDecision(101, BattleRun.MeleeDot, 2);
			hit.Play();
			var stunned = new BattleRun().WithStunDecision(2);
			stunned.Play();

			var wolfFirstTurn = Attacks(hit).Where(a => a.GetAttacker().ID == 2 && a.Turn == 1);
			Assert.Contains(wolfFirstTurn, a => a.Type == AttackType.Spell && a.GetDefender(1) != null);
			var wolfMoves = Attacks(stunned).Where(a => a.GetAttacker().ID == 2 && a.Type != AttackType.Info).ToList();
			Assert.NotEmpty(wolfMoves);
			Assert.All(wolfMoves, a => Assert.Equal(AttackType.Wait, a.Type));
		}

		[Fact]
		public void APassiveIsActivatedAndDeactivatedWithTheWarriorsActivePassives()
		{
			var run = new BattleRun().WithStunDecision(2);

			run.Play();

			Assert.Equal(new[] { "+2:Stun", "-2:Stun" }, run.Views.Passives);
			Assert.Equal(new[] { 1, 0 }, run.Views.PassivesHeld);
		}

		[Fact]
		public void UpdatePassivesReportsIDsThatLeftAndIDsThatCame()
		{
			var stats = new Warrior.Stats();
			stats.HPInitial = 10;
			stats.PassivesActive[1] = Passive(1);
			stats.PassivesActive[2] = Passive(2);
			var warrior = new Warrior(stats);
			var after = new Warrior.Stats { HPMax = 10 };
			after.PassivesActive[2] = Passive(2);
			after.PassivesActive[3] = Passive(3);
			var participant = new Attack.ParticipantInfo { ID = 0, StatsAfterAttack = after };

			warrior.UpdatePassives(participant);

			Assert.Equal(new[] { 1 }, participant.PassivesDeactivated.Select(p => p.Stats.ID));
			Assert.Equal(new[] { 3 }, participant.PassivesActivated.Select(p => p.Stats.ID));
			Assert.Equal(new[] { 2, 3 }, warrior.PassivesActive.Select(p => p.Stats.ID));
		}

		private static PassiveEffect Passive(int id)
		{
			return new PassiveEffect(new PassiveEffect.InitialStats { ID = id });
		}
	}
}
