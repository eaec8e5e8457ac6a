/*
 * Runs the simulator's built-in self-check routines under ConsoleCapture, which returns the text
 * they print. Each test checks both the routine's pass result and parts of its printed text. The
 * "Console output" collection keeps these tests from running in parallel with other tests in that
 * collection that write to the console.
 */
using Tornelia.Questland.Battle2.BattleSimulator.Tests;
using Xunit;

namespace BattleSimulatorTests
{
    [Collection("Console output")]
    public class SelfCheckTests
    {
        [Fact]
        public void AttributeIncrementsGrowPerThreeTurns()
        {
            bool ok = false;
            var text = ConsoleCapture.Run(() => ok = TestAttrIncArray.Execute());
            Assert.True(ok);
            // turn 30: 30*100 + 20*100 + 10*300
            Assert.Contains("Turn: 30 blvl: 11 attack bonus is: 8000\n", text);
            // Turn 31 falls in the same three-turn step as turn 30, so the bonus stays at 8000.
            Assert.Contains("Turn: 31 blvl: 11 attack bonus is: 8000\n", text);
        }

        [Fact]
        public void DescriptionsAreFormatted()
        {
            bool ok = false;
            var text = ConsoleCapture.Run(() => ok = TestDescriptions.Execute());
            Assert.True(ok);
            Assert.Contains("Melee attack <color=#ff5400>(46.7-86.7% ATK", text);
            Assert.Contains("Counter melee attack <color=#ff5400>(0.4x ATK) <color=#ff5400>(35-45% ATK", text);
        }

        [Fact]
        public void MoveMaskDecodesToBoardCells()
        {
            bool ok1 = false, ok2 = false;
            // Both decoders read the same mask, and the captured text holds what each printed, in
            // call order.
            var text = ConsoleCapture.Run(() => { ok1 = TestMoveDecode.Execute(24672); ok2 = TestMoveDecode.Execute2(24672); });
            Assert.True(ok1 && ok2);
            Assert.Equal("(1,0) (1,1) (0,0) (0,1) xx00000\nxx00000", text);
        }

        [Fact]
        public void RandomSpreadsOverItsRange()
        {
            var text = ConsoleCapture.Run(() => TestRandom.Execute());
            // Each of the values 1 to 3 is expected to print a share beginning 0.3, about a third
            // each.
            Assert.Contains("SUM:1%", text);
            foreach (var key in new[] { "     1: 0.3", "     2: 0.3", "     3: 0.3" })
                Assert.Contains(key, text);
        }

        [Fact]
        public void SpiritConcentrationScoresPatterns()
        {
            bool ok = false;
            var text = ConsoleCapture.Run(() => ok = TestSpiritConcentration.Execute());
            Assert.True(ok);
            // The exact printout for three patterns, the second of which scores -1.
            Assert.Equal("Concentration is: 14.333333333333334\nConcentration is: -1\nConcentration is: 11.666666666666666\n", text);
        }

        [Fact]
        public void StartingSpiritSetsAreCounted()
        {
            bool ok = false;
            var text = ConsoleCapture.Run(() => ok = TestStartingSpirits.Execute());
            Assert.True(ok);
            // every board has 14 spirits of three colours: the single counts add up to 1400%
            double singles = 0;
            // Adds up the percentage after the colon on every line that starts with "1x color";
            // the invariant culture reads the point as the decimal separator.
            foreach (var line in text.Split('\n'))
                if (line.StartsWith("1x color"))
                    singles += double.Parse(line.Substring(line.IndexOf(':') + 1).TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture);
            // Allows half a percent of rounding in the printed shares.
            Assert.InRange(singles, 1399.5, 1400.5);
        }
    }
}
