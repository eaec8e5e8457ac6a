/*
 * Runs the older heal and stun effect classes against fighters from the test battle log. The first
 * fighter's hp is set to 500 before the battle is built. Each effect's ExecuteEffect strings and
 * its change to the target are then checked.
 */
using Tornelia.Questland.Battle2.BattleSimulator;
using Xunit;

namespace BattleSimulatorTests
{
    public class OldEffectTests
    {
        [Fact]
        public void OlderEffectClassesWorkOnTheFighter()
        {
            var log = TestLog.Load();
            TestLog.Fighter(log, 1)["hp"] = "500";
            var battle = new BattleSimulator(log);
            var hero = battle._team1[0][0];
            var wolf = battle._team2[0][0];
            var skill = hero.GetActiveSkillBySpirits(2, 1);

            // 10% of the caster's 1000 max hp
            var heal = new ActiveEffectHeal(skill, "self,single,any,1,maxhp,1,10,10,0");
            Assert.Equal(new[] { "+heal=100" }, heal.ExecuteEffect(hero, hero));
            // 500 before the heal plus the 100 healed.
            Assert.Equal(600, hero.GetHp());

            var stun = new ActiveEffectStun(skill, "enemy,single,any,2,100,0");
            Assert.Equal(new[] { "stun=2" }, stun.ExecuteEffect(hero, wolf));
            // A stun of 2 leaves the wolf's Wait1 at 3.
            Assert.Equal(3, wolf.Wait1);
            // The stun's targets are taken from the enemy team's first row, and the wolf comes
            // first.
            Assert.Same(wolf, stun.GetEffectTargets(hero, battle._team1[0], battle._team2[0], 0)[0]);
        }
    }
}
