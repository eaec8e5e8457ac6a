/*
 * Checks the warrior's passive rules on bare model objects, with no battle screen opened. A
 * Warrior is built from Stats, then given an attack participant whose after-attack stats it
 * compares with its own, or asked for a passive's duration or its icon markup.
 */
using System.Collections.Generic;
using System.Linq;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Xunit;

namespace GameTests.Battle
{
	/// <summary>
	/// Sharing the Battle flow collection makes xUnit run these tests one at a time with the screen
	/// tests.
	/// </summary>
	[Collection("Battle flow")]
	public class BattleRulesTests
	{
		[Fact]
		public void UpdatePassivesReportsIDsThatLeftAndIDsThatCame()
		{
			var stats = new Warrior.Stats();
			stats.HPInitial = 10;
			stats.PassivesActive[1] = Passive(1);
			stats.PassivesActive[2] = Passive(2);
			var warrior = new Warrior(stats);
			// Before the attack the warrior holds passives 1 and 2, and after it holds 2 and 3. So
			// 1 leaves, 3 arrives and 2 stays.
			var after = new Warrior.Stats { HPMax = 10 };
			after.PassivesActive[2] = Passive(2);
			after.PassivesActive[3] = Passive(3);
			var participant = new Attack.ParticipantInfo { ID = 0, StatsAfterAttack = after };

			warrior.UpdatePassives(participant);

			Assert.Equal(new[] { 1 }, participant.PassivesDeactivated.Select(p => p.Stats.ID));
			Assert.Equal(new[] { 3 }, participant.PassivesActivated.Select(p => p.Stats.ID));
			// The warrior's own set becomes the after-attack set, in ID order.
			Assert.Equal(new[] { 2, 3 }, warrior.PassivesActive.Select(p => p.Stats.ID));
		}

		[Fact]
		public void PersistentPassiveIsUnlimitedOnlyForItsOwnEffect()
		{
			var stats = new Warrior.Stats();
			stats.HPInitial = 10;
			stats.PassivesActive[1] = new PassiveEffect(new PassiveEffect.InitialStats { ID = 1, Effect = PassiveEffectType.DodgePct, Trigger = PassiveTriggerType.Persistent });
			stats.PassivesActive[2] = new PassiveEffect(new PassiveEffect.InitialStats { ID = 2, Effect = PassiveEffectType.HealPct, Duration = 3 });
			var warrior = new Warrior(stats);

			// HealPct's passive lasts 3 turns. No passive has DamagePct, so its duration is 0,
			// even though passive 1 is persistent.
			Assert.Equal(3, warrior.GetPassiveDuration(PassiveEffectType.HealPct));
			Assert.Equal(0, warrior.GetPassiveDuration(PassiveEffectType.DamagePct));
		}

		// A passive's icon in a text is the sprite of its own effect: healing's, not dodging's.
		[Fact]
		public void APassivesIconIsTheSpriteOfItsEffect()
		{
			var heal = new PassiveEffect(new PassiveEffect.InitialStats { ID = 1, Effect = PassiveEffectType.HealPct });
			Assert.Equal("<sprite=\"passive_effects\" index=\"8\">", heal.GetIcon("FFFFFF"));
		}

		private static PassiveEffect Passive(int id)
		{
			return new PassiveEffect(new PassiveEffect.InitialStats { ID = id });
		}
	}
}
