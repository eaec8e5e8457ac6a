/*
 * Prints the cumulative attack bonus for turns 0–199 under a piecewise-linear schedule. Turns go
 * in groups of three. Every threshold the group has reached adds (ii - k) times its per-step
 * value, so the slope steepens at each threshold. Always returns true.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator.Tests
{
    public class TestAttrIncArray
    {
        public static bool Execute()
        {
            // Keys must be added in ascending order, because the inner loop stops at the first key
            // above ii.
            var increments = new Dictionary<int, int>();
            increments[0] = 100;
            increments[10] = 100;
            increments[20] = 300;
            increments[30] = 400;
            increments[50] = 500;
            increments[80] = 1000;
            increments[100] = 2000;
            increments[120] = 5000;

            for (var i = 0; i < 200; i++)
            {
                long totalInc = 0;
                // Example: turns 30, 31 and 32 all give ii = 30.
                var ii = (i / 3) * 3; // rely on integer artim
                foreach (var kvp in increments)
                {
                    var k = kvp.Key;
                    var v = kvp.Value;

                    if (ii < k)
                        break;

                    // For ii = 30: 30×100 + 20×100 + 10×300 + 0×400 = 8000, then key 50 stops the
                    // loop.
                    totalInc += (ii - k) * v;
                }

                var blvl = 1 + (ii / 3);

                Console.WriteLine("Turn: " + i + " blvl: " + blvl + " attack bonus is: " + totalInc);
            }
            return true;
        }
    }
}
