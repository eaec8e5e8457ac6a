/*
 * Tests of the battle simulator, run on the small log that TestLog loads from this folder. Each
 * test loads a fresh copy of the log, edits its init section, a fighter or a board, and builds a
 * BattleSimulator from it. It then runs the whole battle or single moves and checks the result,
 * the turns done, the move log, the client log or a fighter's state. Moves are given as
 * "code-target" strings, and each move log entry reads code-target-skill-colour-spirits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tornelia.Questland.Battle2.BattleSimulator;
using Tornelia.Stone.Utils;
using Xunit;

namespace BattleSimulatorTests
{
    /// <summary>
    /// Console.SetOut affects the whole process, so this class joins the collection whose tests run
    /// one at a time rather than alongside the other console-reading tests.
    /// </summary>
    [Collection("Console output")]
    public class BattleLogTests
    {
        [Fact]
        public void ReadmeExample_RunsTheLogToAWin()
        {
            var path = TestLog.PathOfLog();
            var output = ConsoleCapture.Run(() =>
            {
                // README example, line for line.
                var log = JsonHelper.Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
                var battle = new BattleSimulator(log);
                battle.ExecuteWholeBattle();
                Console.WriteLine(battle.GetBattleResult());
                Console.WriteLine(battle.ExecuteGetTurnsDone());
                Console.WriteLine(battle.ExecuteGetFullMoveLog());
                Console.WriteLine(battle.GetBattleSimJson(false));
            });
            var lines = output.Split('\n');
            Assert.Equal("win", lines[0].Trim());
            Assert.Equal("3", lines[1].Trim());
            // move code - target - skill id - colour - spirits, one entry a turn
            Assert.Equal("16384-0-101-1-1,16384-0-101-1-1,16384-0-101-1-1", lines[2].Trim());
            Assert.StartsWith("{\"battle_sim\":{\"battle_id\":12345,\"log\":[[\"I\",", lines[3]);
            Assert.Contains("[\"B\",\"end=1\"]],\"is_end\":1,\"error\":\"\"}}", output);
        }

        [Fact]
        public void ClientLogRecordsHitsCounterAndEnd()
        {
            var battle = new BattleSimulator(TestLog.Load());
            battle.ExecuteWholeBattle();
            var clientLog = battle.ExecuteGetFullClientLog();
            // hero hits 100 three times (250 -> 150 -> 50 -> -50), the wolf's counter passive
            // answers each of the first two hits with 20% of its attack
            Assert.Equal(3, CountOf(clientLog, "\"-dmg=100\""));
            // The third hit takes the wolf to -50, so only the first two hits get a "PE" counter
            // entry.
            Assert.Equal(2, CountOf(clientLog, "[\"PE\","));
            Assert.Equal(2, CountOf(clientLog, "\"-dmg=10\""));
            Assert.Equal(1, battle.GetBattleResultInt());
            Assert.Equal(-50, battle.ExecuteGetHpLeftTeam2Fighter00());
            // The total is 3 × 100 = 300 although the wolf held only 250, so damage past zero hp
            // still counts, matching the -50 left.
            Assert.Equal(300, battle.ExecuteGetInflictedHitDamageFighter00());
            Assert.EndsWith("[\"B\",\"end=1\"]", clientLog);
        }

        [Fact]
        public void SameLogReplaysIdentically_OtherSeedDrawsOtherBoards()
        {
            var a = new BattleSimulator(TestLog.Load());
            var b = new BattleSimulator(TestLog.Load());
            a.ExecuteWholeBattle();
            b.ExecuteWholeBattle();
            // Two simulators from the same log must give the same client log, so the whole battle
            // follows from the log and its seed.
            Assert.Equal(a.ExecuteGetFullClientLog(), b.ExecuteGetFullClientLog());

            var log = TestLog.Load();
            TestLog.Init(log)["seed"] = "777";
            var c = new BattleSimulator(log);
            // Neither simulator has run a turn here, so only what construction wrote is compared.
            Assert.NotEqual(new BattleSimulator(TestLog.Load()).GetLastClientLog(), c.GetLastClientLog());
        }

        [Fact]
        public void TurnsLimitEndsTheBattleAsLost()
        {
            var log = TestLog.Load();
            TestLog.Init(log)["turns_limit"] = "3";
            TestLog.Fighter(log, 2)["hp"] = "100000";
            var battle = new BattleSimulator(log);
            battle.ExecuteWholeBattle();
            Assert.Equal("lost", battle.GetBattleResult());
            // The wolf's 100000 hp keeps the hero from winning, and the reported count is 2, one
            // below the limit of 3.
            Assert.Equal(2, battle.ExecuteGetTurnsDone());
        }

        [Fact]
        public void ForcedSimMoveCastsTheNamedColourEveryTurn()
        {
            var battle = new BattleSimulator(TestLog.Load());
            // colour 3, one spirit, target position 1: the magic hit 301
            battle.ExecuteWholeBattle("sim:3-1-1");
            Assert.Equal("win", battle.GetBattleResult());
            // Every entry carries target 1 and skill 301, colour 3, one spirit, from the forced
            // "sim:3-1-1".
            Assert.Equal("16384-1-301-3-1,16384-1-301-3-1,16384-1-301-3-1", battle.ExecuteGetFullMoveLog());
        }

        [Fact]
        public void SingleMoveOfInvalidShapeFallsBackToTopLeftSpirit()
        {
            var log = TestLog.Load();
            TestLog.Board(TestLog.Fighter(log, 1), "31111112222222");
            var battle = new BattleSimulator(log);
            // three spirits in a row is no valid move: one spirit at column 0 of row 0 is used
            Assert.True(battle.ExecuteSingleMove("28672-1"));
            // The top-left spirit is colour 3, so skill 301 is used with one spirit.
            Assert.Equal("28672-1-301-3-1", battle.ExecuteGetFullMoveLog());
            // The wolf starts at 250 hp, and one 100 hit leaves 150.
            Assert.Equal(150, battle.ExecuteGetHpLeftTeam2Fighter00());

            // a 2x2 block whose top-left spirit has another colour is no four-spirit move either
            log = TestLog.Load();
            TestLog.Board(TestLog.Fighter(log, 1), "21223331122333");
            battle = new BattleSimulator(log);
            battle.ExecuteSingleMove("24672-1");
            // The top-left spirit is colour 2, so skill 201 is used with one spirit.
            Assert.Equal("24672-1-201-2-1", battle.ExecuteGetFullMoveLog());
        }

        [Fact]
        public void MobUsesItsSecondSkillWhenItsWaitRunsOut()
        {
            var log = TestLog.Load();
            // Six turns and 100000 hp keep the wolf alive long enough to cast four times.
            TestLog.Init(log)["turns_limit"] = "6";
            var wolf = TestLog.Fighter(log, 2);
            wolf["hp"] = "100000";
            var skills = (List<object>)wolf["askills"];
            var second = new Dictionary<string, object>((Dictionary<string, object>)skills[0]);
            second["id"] = "901";
            second["wt"] = "2";
            skills.Add(second);
            var battle = new BattleSimulator(log);
            battle.ExecuteWholeBattle();
            var clientLog = battle.ExecuteGetFullClientLog();
            var casts = new List<string>();
            // Splitting on the skill marker leaves each cast's id at the start of a part; only ids
            // starting with 9 belong to the wolf, and Substring(0, 3) keeps the three-digit id.
            foreach (var part in clientLog.Split("\"+skl="))
                if (part.StartsWith("9")) casts.Add(part.Substring(0, 3));
            // A wait of 2 makes the casts alternate between the first skill 900 and the added 901.
            Assert.Equal(new[] { "900", "901", "900", "901" }, casts);
        }

        [Fact]
        public void BossShieldGrowsByItsIncrementArray()
        {
            var log = TestLog.Load();
            var wolf = TestLog.Fighter(log, 2);
            wolf["hp"] = "100000";
            // 10 more shield for every turn the wolf has moved
            wolf["shd_array"] = new Dictionary<string, object> { { "0", "10" } };
            var battle = new BattleSimulator(log);
            for (int i = 0; i < 3; i++)
                Assert.True(battle.ExecuteSingleMove());
            // Three wolf moves at 10 each give a shield of 30.
            Assert.Equal(30, battle._team2[0][0].GetShield0());
        }

        [Fact]
        public void DodgedMeleeHitLeavesTheShieldWhole()
        {
            var log = TestLog.Load();
            var wolf = TestLog.Fighter(log, 2);
            wolf["shield"] = "500";
            wolf["shield0"] = "500";
            // A dodge of 100 makes the melee hit miss, as the "-dodge" entry shows.
            wolf["dodge"] = "100";
            // all blue: the hero's single top-left spirit is the melee hit 101
            TestLog.Board(TestLog.Fighter(log, 1), "11111111111111");
            var battle = new BattleSimulator(log);
            Assert.True(battle.ExecuteSingleMove("16384-1"));
            Assert.Contains("\"-dodge\"", battle.ExecuteGetFullClientLog());
            // The missed hit leaves the 500 shield untouched.
            Assert.Equal(500, battle._team2[0][0].GetShield());
        }

        [Fact]
        public void LogWithoutTeamsOrSeedIsRejected()
        {
            var log = TestLog.Load();
            TestLog.Init(log).Remove("team2");
            // The check happens in the constructor, before any turn runs.
            var ex = Assert.Throws<Exception>(() => new BattleSimulator(log));
            Assert.Equal("Team 1/2 not found in data", ex.Message);

            log = TestLog.Load();
            TestLog.Init(log).Remove("seed");
            ex = Assert.Throws<Exception>(() => new BattleSimulator(log));
            // Only the start of the message is checked.
            Assert.StartsWith("Could not parse seed", ex.Message);
        }

        [Fact]
        public void UnknownSkillEffectIsRejected()
        {
            var log = TestLog.Load();
            var skill = (Dictionary<string, object>)((List<object>)TestLog.Fighter(log, 2)["askills"])[0];
            // The name before '=' is what gets checked, and the message repeats it.
            skill["eff"] = "fireball=enemy,single,any,1";
            var ex = Assert.Throws<Exception>(() => new BattleSimulator(log));
            Assert.Equal("Unknown effect name, got: fireball", ex.Message);

            log = TestLog.Load();
            var passive = (Dictionary<string, object>)((List<object>)TestLog.Fighter(log, 2)["pskills"])[0];
            passive["eff"] = "fireball=self,1";
            ex = Assert.Throws<Exception>(() => new BattleSimulator(log));
            // A passive skill's unknown effect gets its own message, marked "@passive skill".
            Assert.Equal("Unknown effect name @passive skill, got: fireball", ex.Message);
        }

        [Fact]
        public void PlayerWithoutSkillForTheSpiritsItUsesFails()
        {
            var log = TestLog.Load();
            var skills = (List<object>)TestLog.Fighter(log, 1)["askills"];
            skills.RemoveAt(2); // no colour 3 single-spirit skill
            TestLog.Board(TestLog.Fighter(log, 1), "31111112222222");
            var battle = new BattleSimulator(log);
            // Construction succeeds; the error comes once the battle runs and the top-left
            // colour-3 spirit needs the removed skill.
            var ex = Assert.Throws<Exception>(() => battle.ExecuteWholeBattle());
            Assert.Equal("Fighter #1 Hero doesn't contain skill for [color,spirits]: 3,1", ex.Message);
        }

        [Fact]
        public void DeletingMoreSpiritsThanTheFighterHoldsRemovesOnlyThoseItHas()
        {
            var log = TestLog.Load();
            TestLog.Board(TestLog.Fighter(log, 1), "22222222222221");
            var battle = new BattleSimulator(log);
            var hero = battle._team1[0][0];
            // a single blue spirit, at column 6 of row 1: mask bit 6 - 6 = 0
            Assert.Equal(1, hero.DeleteSpirits(1, 3));
            // Row 0 is unchanged, and row 1, after the '|' separator, is one spirit shorter.
            Assert.Equal("2222222|222222", hero.SpiritsToString().Substring(0, 14));
            var blue1 = hero.GetActiveSkillBySpirits(1, 1);
            // each removed spirit lowers the AI chance of that colour's skills
            Assert.Equal(-1 - 3 * 1 * 5, blue1.AiChance);
        }

        /// <summary>
        /// Counts matches of part in text by ordinal search.
        /// </summary>
        private static int CountOf(string text, string part)
        {
            int n = 0, i = 0;
            // Moving past each match by part's length counts non-overlapping matches only; with no
            // match the count stays 0.
            while ((i = text.IndexOf(part, i, StringComparison.Ordinal)) >= 0) { n++; i += part.Length; }
            return n;
        }
    }
}
