/*
 * Checks the text built from skill effect strings. Static calls fill a template's placeholders for
 * the interface at a given level, adding coloured ranges, upgrade increments and trigger values. A
 * battle instance instead fills skill text from its owner's stats and reports an active skill's
 * targets.
 */
using Tornelia.Questland.Battle2.BattleSimulator;
using Xunit;

namespace BattleSimulatorTests
{
    public class DescriptionTests
    {
        /// <summary>
        /// The sprite tag that follows an upgrade increment when increments are asked for.
        /// </summary>
        private const string Upg = "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a>";

        [Fact]
        public void ActiveSkillForInterfaceShowsRangeAtLevelAndIncrement()
        {
            // level 10: 44 + 9 * 0.3 = 46.7 up to 84 + 9 * 0.3 = 86.7
            var text = BattleSimulator.ExecuteGetActiveDescriptionForInterface(
                "hit=enemy,single,any,1,attack,1,44,84,0.3,20,20,0,0,100,0", 10, "Melee #MELEE# skip #SKIPMELEE#", "", true);
            Assert.Equal("Melee <color=#ff5400>(46.7-86.7% ATK<sprite=\"skill_atlas\" name=\"atk\" color=#ff5400>)</color>"
                + "<color=#86ff1a> 0.3%" + Upg + "</color> skip <color=#f9bc2a>(20%)</color>", text);
        }

        [Fact]
        public void ConditionalEffectsAreDescribedAfterABlankLine()
        {
            var text = BattleSimulator.ExecuteGetActiveDescriptionForInterface(
                "heal=self,single,any,1,maxhp,1,10,20,0;condition=shield,0;heal=self,single,any,1,maxhp,1,30,30,0",
                1, "Heal #HEAL#", "No shield: heal #HEAL#", false);
            const string hp = "% max HP<sprite=\"skill_atlas\" name=\"hp\" color=#86ff1a>)</color>";
            Assert.Equal("Heal <color=#86ff1a>(10-20" + hp + "\n\nNo shield: heal <color=#86ff1a>(30" + hp, text);
        }

        [Fact]
        public void PassiveSkillForInterfaceFillsChanceAndTriggerParam()
        {
            // level 5: 25 + 4 * 0.5 = 27
            var text = BattleSimulator.ExecuteGetPassiveDescriptionForInterface(
                "stun=enemies,1,25,0.5,stun", 5, "Stun #STUN_CHANCE# below #TRIGGER_PARAM#%", true, 30);
            Assert.Equal("Stun 27%<color=#86ff1a> 0.5" + Upg + "</color> below 30%", text);
        }

        [Fact]
        public void BattleDescriptionUsesTheOwnersStats()
        {
            var battle = new BattleSimulator(TestLog.Load());
            // the hero has 100 attack and 1000 max hp: 400% hit, 40% heal
            Assert.Equal("Melee attack <color=#ff5400>400-400</color>", battle.GetActiveSkillDescriptionByHash(1104));
            Assert.Equal("Heal <color=#86ff1a>400</color>", battle.GetActiveSkillDescriptionByHash(1204));
            // An unknown hash gives an empty string, not an error.
            Assert.Equal("", battle.GetActiveSkillDescriptionByHash(9999));
            battle.GetActiveSkillTargets(204, out var team, out var range, out var row);
            Assert.Equal(ActiveTargetTeam.Self, team);
            Assert.Equal(ActiveTargetRange.Single, range);
            Assert.Equal(ActiveTargetRow.Any, row);
        }

        [Fact]
        public void UnknownTargetWordIsRejected()
        {
            // The word enemies is accepted in the passive effect string above, but not as an
            // active target team.
            var ex = Assert.Throws<System.Exception>(() => BattleSimulator.ExecuteGetActiveDescriptionForInterface(
                "hit=enemies,single,any,1,attack,1,44,84,0.3,20,20,0,0,100,0", 1, "", "", false));
            Assert.Equal("Target team not defined properly: enemies", ex.Message);
        }
    }
}
