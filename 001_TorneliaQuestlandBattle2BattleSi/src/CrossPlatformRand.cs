/*
 * Seeded pseudo-random source whose state is a decimal string. Next hashes that string with MD5
 * and reads the first four hash bytes as an unsigned 32-bit number. The decimal text of that
 * number becomes the next state, so a seed fixes the whole sequence. NextRange maps a draw onto an
 * inclusive range by modulo, ChancePercent compares a 0.00–100.00 draw to a chance, and storeSeed
 * and restoreSeed save and rewind the state.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class CrossPlatformRand
    {
        private readonly int _baseSeed;
        private string _nextSeed;
        private string _storedSeed;

        public CrossPlatformRand(int seed)
        {
            _baseSeed = seed;
            _storedSeed = _nextSeed = _baseSeed.ToString();
        }

        /// <summary>
        /// Returns base seed used with construction
        /// </summary>
        public int GetBaseSeed()
        {
            return _baseSeed;
        }

        /// <summary>
        /// Stores current seed for later usage with restoreSeed
        /// </summary>
        public void storeSeed()
        {
            _storedSeed = _nextSeed;
        }

        /// <summary>
        /// Restores the seed saved with storeSeed
        /// </summary>
        public void restoreSeed()
        {
            _nextSeed = _storedSeed;
        }

        public uint Next()
        {
            // The first 8 hex characters are the first four hash bytes read most significant
            // first; the state is then always a non-negative decimal string.
            var hex = uint.Parse(GenerateMD5(_nextSeed).Substring(0, 8), System.Globalization.NumberStyles.HexNumber);
            _nextSeed = hex.ToString();
            return hex;
        }

        public int NextRange(int min, int max)
        {
            // A step is consumed before the ends are swapped, so every call advances the state
            // once whatever order min and max arrive in.
            var mt = Next();

            if (min > max)
            {
                var t = min;
                min = max;
                max = t;
            }

            var ourTopRange = 1 + max - min;

            // Example: min 1 and max 3 give a span of 3, so the result is 1 plus the draw modulo
            // 3.
            return (int)(min + (mt % ourTopRange));
        }

        public long NextRange(long min, long max)
        {
            var mt = Next();

            if (min > max)
            {
                var t = min;
                min = max;
                max = t;
            }

            var ourTopRange = 1L + max - min;

            return min + (int)(mt % ourTopRange);
        }

        public bool ChancePercent(double chancePercent)
        {
            // Same 0.00–100.00 draw and two-decimal rounding as CrossMonoRand.IsRandPercent, but
            // taken from the MD5 chain.
            var rnd = NextRange(0, 10000) / 100.0;
            chancePercent = Math.Round(chancePercent, 2, MidpointRounding.AwayFromZero);
            return rnd <= chancePercent;
        }

        public static string GenerateMD5(string input)
        {
            // A null input is hashed as an empty string.
            if (input == null)
                input = "";
            var asciiBytes = Encoding.ASCII.GetBytes(input);
            byte[] hashedBytes;
            using (var md5 = new MD5CryptoServiceProvider())
            {
                hashedBytes = md5.ComputeHash(asciiBytes, 0, asciiBytes.Length);
            }

            var sb = new StringBuilder();
            foreach (var b in hashedBytes)
            {
                // Two lowercase hex digits per byte turn the 16-byte hash into 32 characters, so
                // Next's Substring(0, 8) always has input.
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
