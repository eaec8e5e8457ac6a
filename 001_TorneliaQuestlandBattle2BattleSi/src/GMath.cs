using System;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public static class GMath
    {
        // Shared source for the static draws below, seeded like the parameterless BattleSimulator.
        private static readonly CrossMonoRand _rand = new CrossMonoRand(DateTime.Now.Millisecond);

        /// <summary>
        /// Random integer in [min, max], both ends included; the ends may come in either order.
        /// </summary>
        public static int Rand(int min, int max)
        {
            lock (_rand) return _rand.NextRange(min, max);
        }

        /// <summary>
        /// True with the given chance in percent, at a resolution of 0.01%.
        /// </summary>
        public static bool IsRandPercent(double chancePercent)
        {
            lock (_rand) return _rand.IsRandPercent(chancePercent);
        }

        public static double Round(double value)
        {
            // Math.Round defaults to banker's rounding; away-from-zero keeps results stable.
            return Math.Round(value, MidpointRounding.AwayFromZero); // rounding 1.5 => 2, 2.5 => 3
        }

        public static long Floor(double value)
        {
            return (long)Math.Floor(value);
        }

        public static long Ceil(double value)
        {
            return (long)Math.Ceiling(value);
        }

        /// <summary>
        /// Values of 10000 and up are abbreviated; for example 12345 gives "12.35k".
        /// </summary>
        public static string FormatKMB(long num)
        {
            if (num >= 1000000000)
                return (Math.Round(num / 1000000000.0)).ToString("0.#") + "B";
            else if (num >= 1000000)
                return (Math.Round(num / 1000000.0)).ToString("0.#") + "M";
            else if (num >= 10000)
                return (Math.Round(num / 1000.0, 2)).ToString("0.#") + "k";
            else
                return num.ToString();
        }
    }
}
