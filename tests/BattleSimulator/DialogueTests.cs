/*
 * Checks dialogue skills end to end. Text rows are split into the list shape that
 * DialogueSkill.parseListOfSkills reads, and randomizeDialogueEffects draws one entry from each of
 * three lists. Each drawn entry is printed through toDataArray, or as "none" when a list gave
 * nothing. The tests pin down that a draw is repeatable, that one effect is drawn at most once per
 * turn, and that parsing keeps the effect and its numbers.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle2.BattleSimulator;
using Xunit;

namespace BattleSimulatorTests
{
    public class DialogueTests
    {
        private static List<DialogueSkill> List(params string[] rows)
        {
            // Each row becomes a list of its comma-separated fields, all still strings;
            // toDataArray later prints the numeric fields unquoted, so the parser has turned them
            // into numbers.
            var json = new List<object>();
            foreach (var row in rows)
                json.Add(new List<object>(row.Split(',')));
            return DialogueSkill.parseListOfSkills(json);
        }

        private static string Draw(int seed, int turns, List<DialogueSkill> a, List<DialogueSkill> b, List<DialogueSkill> c)
        {
            var drawn = DialogueSkill.randomizeDialogueEffects(seed, turns, a, b, c);
            // A null entry becomes "none", so the joined text keeps one slot for each drawn entry.
            return string.Join(" ", drawn.ConvertAll(s => s == null ? "none" : s.toDataArray()));
        }

        [Fact]
        public void SameSeedAndTurnGiveTheSameThreeSkills()
        {
            var a = List("AttackPct,10,1,2,5", "HpPct,5,1,2,5");
            var b = List("AttackPct,10,1,2,5", "MagicPct,5,1,2,5");
            var c = List("ShieldPct,10,1,2,5", "DodgePct,5,1,2,5");
            var first = Draw(42, 3, a, b, c);
            Assert.Equal(first, Draw(42, 3, a, b, c));
            // seed and turn only count as their sum
            Assert.Equal(first, Draw(44, 1, a, b, c));
            // Seed 42 at turn 3 takes one skill from each list in list order: HpPct from the
            // first, MagicPct from the second and ShieldPct from the third.
            Assert.Equal("[\"HpPct\",5,1,2,5] [\"MagicPct\",5,1,2,5] [\"ShieldPct\",10,1,2,5]", first);
        }

        [Fact]
        public void AnEffectIsDrawnOnlyOnceATurn()
        {
            // the second and third lists offer nothing but the effect the first list gave
            var a = List("HpPct,5,1,2,1");
            var b = List("HpPct,7,1,2,9");
            var c = List("HpPct,9,1,2,9", "DodgePct,3,1,1,1");
            // The second list offers only HpPct, already drawn from the first list, so its slot is
            // none; the third list gives DodgePct instead of its HpPct.
            Assert.Equal("[\"HpPct\",5,1,2,1] none [\"DodgePct\",3,1,1,1]", Draw(7, 1, a, b, c));
        }

        [Fact]
        public void ParsedSkillsKeepTheirEffect()
        {
            var skill = List("MagicPct,15,2,3,4")[0];
            Assert.Equal(BuffEffect.MagicPct, skill.getEffect());
            Assert.Equal("[\"MagicPct\",15,2,3,4]", skill.toDataArray());
        }
    }
}
