/*
 * Builds three hand-drawn 7×2 boards and prints AiHelpers.CalculateSpiritsConcentration for each,
 * with 1 as its second argument. Consecutive pattern strings give the top and bottom rows. A '1'
 * becomes 1, while a space becomes ' ' - '0', which is -16.
 */
using System;

namespace Tornelia.Questland.Battle2.BattleSimulator.Tests
{
    public class TestSpiritConcentration
    {
        public static bool Execute()
        {
            var pattern = new string[]
            {
                " 1 1   ",
                " 1 1 11",
                " 11    ",
                " 11 11 ",
                " 1 1   ",
                " 1 111 ",
            };

            var m = new int[7, 2];

            // Steps by two because each board takes two strings, so the pattern needs an even
            // count of strings, each at least 7 characters long.
            for (var i = 0; i < pattern.Length; i += 2)
            {
                for (var j = 0; j <= 6; j++)
                    m[j, 0] = pattern[i][j] - '0';
                for (var j = 0; j <= 6; j++)
                    m[j, 1] = pattern[i + 1][j] - '0';

                var conc = AiHelpers.CalculateSpiritsConcentration(m, 1);
                Console.WriteLine("Concentration is: " + conc);
            }

            return true;
        }
    }
}
