/*
 * Draws 10000 values in 1–3 from CrossMonoRand seeded with 2 and prints each one. It then prints
 * each value's observed share and the sum of the shares.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator.Tests
{
    public class TestRandom
    {
        public static void Execute()
        {
            var r1 = new CrossMonoRand(2);

            var sim = new Dictionary<long, int>();

            for (var i = 0; i < 10000; i++)
            {
                var p = r1.NextRange(1, 3);
                if (sim.ContainsKey(p))
                    sim[p]++;
                else
                    sim[p] = 1;

                Console.Write(p + " ");
            }

            Console.WriteLine("");
            Console.WriteLine("");

            var sum = 0.0;
            foreach (var kvp in sim)
            {
                // Each share is count / 10000 rounded to 10 places, so an even spread gives about
                // 0.333 per value.
                var d = Math.Round(kvp.Value / 10000.0, 10);
                sum += d;
                Console.WriteLine(kvp.Key.ToString().PadLeft(6) + ": " + d + "%");
            }

            Console.WriteLine("SUM:" + sum + "%");
        }
    }
}
