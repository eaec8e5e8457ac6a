/*
 * Estimates starting-board odds. A million times it clears a Fighter's spirits and refills them
 * with RandomizeMissingSpirits. Per color it tallies 2×2 blocks, adjacent same-color pairs and
 * single cells, then prints each tally per board as a percent. The loop reads s, fetched once
 * before it, so the tallies follow each refill only if Spirits returns the array the fighter
 * fills.
 */
using System;

namespace Tornelia.Questland.Battle2.BattleSimulator.Tests
{
    public class TestStartingSpirits
    {
        public static bool Execute()
        {
            var f1 = new Fighter();

            var s = f1.Spirits;

            var fourSpiritSets = new int[3];
            var twoSpiritSets = new int[3];
            var oneSpiritSets = new int[3];

            var boardCount = 1000000;
            for (var i = 0; i < boardCount; i++)
            {
                f1.ClearSpirits();
                f1.RandomizeMissingSpirits();

                for (int j = 0; j <= 6; j++)
                {
                    // Cell values index the tally arrays as value minus 1, so they must be 1 to 3,
                    // or the index falls outside the arrays.
                    var sj = s[j, 0];
                    // A 2×2 block starting at column j; it is also counted again in the pair
                    // tallies below.
                    if (j <= 5 && s[j, 0] == sj && s[j + 1, 0] == sj && s[j, 1] == sj && s[j + 1, 1] == sj)
                        fourSpiritSets[sj - 1]++;
                    if (j <= 5 && s[j, 0] == sj && s[j + 1, 0] == sj)
                        twoSpiritSets[sj - 1] += 1;
                    // Vertical pairs are counted under the top cell's color.
                    if (s[j, 0] == sj && s[j, 1] == sj)
                        twoSpiritSets[sj - 1] += 1;
                    oneSpiritSets[sj - 1]++;

                    sj = s[j, 1];
                    if (j <= 5 && s[j, 1] == sj && s[j + 1, 1] == sj)
                        twoSpiritSets[sj - 1] += 1;
                    // Every column adds two single cells, so singles total 14 per board and the
                    // three 1x lines add up to about 1400%.
                    oneSpiritSets[sj - 1]++;
                }
            }

            // check results
            Console.WriteLine("Results - starting spirit sets probabilities:");
            for (var i = 0; i <= 2; i++)
            {
                // Each figure is a tally divided by the board count, rounded to 3 places and
                // scaled by 100, so it is an average per board and can exceed 100%.
                Console.WriteLine("4x color" + (i + 1) + ": " + 100.0 * Math.Round(fourSpiritSets[i] / (1.0 * boardCount), 3) + "%");
                Console.WriteLine("2x color" + (i + 1) + ": " + 100.0 * Math.Round(twoSpiritSets[i] / (1.0 * boardCount), 3) + "%");
                Console.WriteLine("1x color" + (i + 1) + ": " + 100.0 * Math.Round(oneSpiritSets[i] / (1.0 * boardCount), 3) + "%");
            }

            return true;
        }

    }
}
