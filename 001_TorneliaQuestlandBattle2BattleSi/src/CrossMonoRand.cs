/*
 * Deterministic pseudo-random source built on a 48-bit linear congruential generator whose whole
 * state is one long, so a seed fixes the whole sequence. Next joins two steps into 53 bits and
 * divides by 2^53 to get a double in [0, 1), NextRange scales that onto an inclusive range, and
 * IsRandPercent compares a 0.00–100.00 draw to a chance. StoreSeed and RestoreSeed snapshot and
 * rewind the state so a caller can replay draws.
 */
using System;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class CrossMonoRand
    {
        private const long A = 0x5DEECE66DL;

        private const long C = 0x0B;

        private readonly long _baseSeed;

        private long _nextSeed;

        private long _storedSeed;

        public CrossMonoRand(int seed)
        {
            _baseSeed = seed;
            _storedSeed = _nextSeed = _baseSeed;
        }

        public int GetBaseSeed()
        {
            return (int)_baseSeed;
        }

        public void StoreSeed()
        {
            _storedSeed = _nextSeed;
        }

        public void RestoreSeed()
        {
            _nextSeed = _storedSeed;
        }

        private int NextHelper(int bits)
        {
            // The mask keeps the low 48 bits of the 64-bit product; shifting by 48 - bits returns
            // the top bits of that state, e.g. 26 bits are state bits 47 down to 22.
            _nextSeed = _nextSeed * A + C & 0xFFFFFFFFFFFF;
            return (int)(_nextSeed >> (48 - bits));
        }

        private double Next()
        {
            return (((long)NextHelper(26) << 27) + NextHelper(27)) / (double)(1L << 53);
        }

        public int NextRange(int min, int max)
        {
            if (min > max)
            {
                var aux = min;
                min = max;
                max = aux;
            }

            // With min 1 and max 3 the span is 3 and Next() is below 1, so the floor yields 1, 2
            // or 3.
            return (int)Math.Floor(min + (1 + max - min) * Next());
        }

        public long NextRange(long min, long max)
        {
            if (min > max)
            {
                var aux = min;
                min = max;
                max = aux;
            }

            return (long)Math.Floor(min + (1 + max - min) * Next());
        }

        public bool IsRandPercent(double chancePercent)
        {
            // The draw is one of 10001 values from 0.00 to 100.00 in steps of 0.01, and the chance
            // is rounded to the same two decimals before comparing.
            var rnd = NextRange(0, 10000) / 100.0;
            chancePercent = Math.Round(chancePercent, 2, MidpointRounding.AwayFromZero);
            return rnd <= chancePercent;
        }
    }
}
