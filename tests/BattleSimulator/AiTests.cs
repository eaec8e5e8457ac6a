using System.Collections.Generic;
using Tornelia.Questland.Battle2.BattleSimulator;
using Xunit;

namespace BattleSimulatorTests
{
    public class AiTests
    {
        // row 0 "1122333", row 1 "1122333": a 2x2 block of each colour (colour 1 at column 0,
        // colour 2 at column 2, colour 3 at column 4)
        private const string Blocks = "11223331122333";

        private static BattleSimulator Battle(string ai, string board, int flags = 0, string heroHp = "1000", int featured = 0)
        {
            var log = TestLog.Load();
            var hero = TestLog.Fighter(log, 1);
            hero["ai"] = ai;
            hero["hp"] = heroHp;
            TestLog.Board(hero, board);
            TestLog.Init(log)["flags"] = flags.ToString();
            TestLog.Init(log)["be_featured_color"] = featured.ToString();
            return new BattleSimulator(log);
        }

        private static void Move(BattleSimulator battle, out int code, out int target)
        {
            var hero = battle._team1[0][0];
            hero.FighterAi.DeterminePlayerMove(hero, new List<Fighter>(battle._team2[0]), out code, out target);
        }

        [Fact]
        public void PvE_TakesTheBiggestHitAndHealsWhenLow()
        {
            Move(Battle("player_campaign", Blocks, flags: 1), out var code, out var target);
            Assert.Equal(24672, code); // colour 1 block at column 0: (24576 >> 0) + (96 >> 0)
            Assert.Equal(0, target);

            // at 20% hp or less the biggest heal (colour 2 block at column 2) comes first
            Move(Battle("player_campaign", Blocks, flags: 1, heroHp: "200"), out code, out target);
            Assert.Equal((24576 >> 2) + (96 >> 2), code);
        }

        [Fact]
        public void PvE_WithoutItsFlagKeepsTheDefaultMove()
        {
            Move(Battle("player_attacker", Blocks), out var code, out var target);
            Assert.Equal(16384, code);
            Assert.Equal(0, target);
        }

        [Fact]
        public void PvP_PenalisesTheColourItPicked()
        {
            var battle = Battle("player_defender", Blocks);
            Move(battle, out var code, out _);
            var hero = battle._team1[0][0];
            int color = hero.Spirits[0, 0];
            int spirits = code == 16384 ? 1 : code == 16448 ? 2 : 4;
            Assert.Contains(code, new[] { 16384, 16448, 24672 });
            foreach (var skill in hero.GetAllActiveSkills())
            {
                int start = skill.RequiredSpirits == 1 ? 466 : skill.RequiredSpirits == 2 ? 200 : 7;
                int penalty = skill.Color != color ? 0 : (skill.RequiredSpirits == 1 ? 60 : 30) * spirits;
                Assert.Equal(System.Math.Max(-10, start - penalty), skill.AiChance);
            }
            Assert.Contains("is hitting with new AI", battle.ExecuteGetFullClientLog());
        }

        [Fact]
        public void EventBoss_UsesTheFeaturedColourBlockFirst()
        {
            Move(Battle("player_event_boss", Blocks, featured: 3), out var code, out _);
            Assert.Equal((24576 >> 4) + (96 >> 4), code);
        }

        [Fact]
        public void EventBoss_WithoutFeaturedSpiritsPicksTheMostDamage()
        {
            // row 0 all white (heals), row 1 all blue (melee hits); featured red is absent
            Move(Battle("player_event_boss", "22222221111111", featured: 3), out var code, out _);
            Assert.Equal(96, code); // the blue pair at columns 0-1 of row 1
        }

        [Fact]
        public void EventBoss_WeighsEachMoveBeforeComparingIt()
        {
            // row 0 "1333222", row 1 "2121212": featured red is scarce only in row 1, so a move
            // there counts double; the blue single at column 1 of row 1 (100 damage, weighed 200)
            // beats the earlier one at column 0 of row 0 (100)
            Move(Battle("player_event_boss", "13332222121212", featured: 3), out var code, out _);
            Assert.Equal(64 >> 1, code);
        }

        [Fact]
        public void Campaign_TargetsTheHighestAttackOrder()
        {
            var log = TestLog.Load();
            var wolves = (List<object>)((List<object>)TestLog.Init(log)["team2"])[0];
            var second = new Dictionary<string, object>((Dictionary<string, object>)wolves[0]);
            second["id"] = "3";
            second["pos"] = "2";
            second["ai_attack_order"] = "5";
            wolves.Add(second);
            TestLog.Init(log)["flags"] = "3";
            var battle = new BattleSimulator(log);
            int code = 16384, target = 0;
            PvCampaign.GetMove(battle._team1[0][0], battle._team2[0], ref code, ref target);
            Assert.Equal(2, target);
            Assert.Equal(16384, code);
        }
    }
}
