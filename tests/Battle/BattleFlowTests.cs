using System.Linq;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Xunit;

namespace GameTests.Battle
{
	/// <summary>
	/// The hero (warrior 1) fights a wolf (2) and then, in a second wave, a bear (3).
	/// </summary>
	[Collection("Battle flow")]
	public class BattleFlowTests
	{
		[Fact]
		public void ABattlePlaysFromItsInfoToItsResult()
		{
			var run = new BattleRun();

			var result = run.Play();

			Assert.Equal(BattleResultType.Win, result);
			Assert.Single(run.Finished);
			Assert.Equal(BattleResultType.Win, run.Info.Result);
			Assert.False(run.Warrior(2).IsAlive);
			Assert.False(run.Warrior(3).IsAlive);
			Assert.True(run.Warrior(1).IsAlive);
			Assert.True(run.Warrior(1).HPCurrent < 1000);
		}

		[Fact]
		public void ThePlayersDecisionCastsTheSpellOfTheMergedDotOnTheChosenTarget()
		{
			// Left alone, the AI opens with the stun spell; the player merges a melee dot instead.
			var run = new BattleRun().WithFirstDecision(101, BattleRun.MeleeDot, 2);

			run.Play();

			var first = run.Views.Spells.First();
			Assert.Equal(1, first.GetAttacker().ID);
			Assert.Equal(1, first.Turn);
			Assert.Equal(150, first.GetDefender(2).HPAfterAttack);
		}

		[Fact]
		public void AReplayOfTheStoredAttacksGivesTheSameResult()
		{
			var live = new BattleRun().WithStunDecision(2);
			live.Play();
			var liveHits = live.Views.AttacksHit.Select(a => a.ID).ToList();
			var hp = new[] { 1, 2, 3 }.Select(id => live.Warrior(id).HPCurrent).ToList();

			var replay = new BattleRun(live.Info);
			replay.Flow.Replay();

			Assert.Equal(liveHits, replay.Views.AttacksHit.Select(a => a.ID).ToList());
			Assert.Equal(hp, new[] { 1, 2, 3 }.Select(id => replay.Warrior(id).HPCurrent).ToList());
			Assert.Equal(new[] { "+2:Stun", "-2:Stun" }, replay.Views.Passives);
			Assert.Equal(BattleResultType.Win, replay.Info.Result);
		}

		[Fact]
		public void TheScreensViewsAreToldOfEveryAttackSpellAndPassive()
		{
			var run = new BattleRun().WithStunDecision(2);

			run.Play();

			int attacks = run.Info.GetAttacksCount();
			Assert.Equal(attacks, run.Views.AttacksPerformed.Count);
			Assert.Equal(attacks, run.Views.AttacksHit.Count);
			var spells = Enumerable.Range(0, attacks).Select(run.Info.GetAttack).Where(a => a.Type == AttackType.Spell);
			Assert.Equal(spells.Select(a => a.ID), run.Views.Spells.Select(a => a.ID));
			Assert.Equal(new[] { "+2:Stun", "-2:Stun" }, run.Views.Passives);
		}
	}
}
