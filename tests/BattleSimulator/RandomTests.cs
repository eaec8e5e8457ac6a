/*
 * Checks the two portable random generators against values worked out by hand. CrossPlatformRand
 * chains MD5: each value is the first four bytes of the MD5 of the previous value's decimal text.
 * CrossMonoRand is rebuilt here as a 48-bit linear congruential step whose two outputs form a
 * 53-bit double. Both generators are also tested for storing and restoring their place, so a
 * stored draw repeats exactly.
 */
using System.Security.Cryptography;
using System.Text;
using Tornelia.Questland.Battle2.BattleSimulator;
using Xunit;

namespace BattleSimulatorTests
{
    public class RandomTests
    {
        [Fact]
        public void CrossPlatformRandChainsMd5OfThePreviousValue()
        {
            var rand = new CrossPlatformRand(42);
            uint first = rand.Next();
            Assert.Equal(0xa1d0c6e8u, first); // md5("42") starts a1d0c6e8
            var md5 = MD5.HashData(Encoding.ASCII.GetBytes(first.ToString()));
            // Big-endian: the first hash byte becomes the top byte of the value.
            uint expected = (uint)(md5[0] << 24 | md5[1] << 16 | md5[2] << 8 | md5[3]);
            Assert.Equal(expected, rand.Next());

            var again = new CrossPlatformRand(42);
            // NextRange(9, 0) takes its ends in either order and maps the value by remainder over
            // the ten values 0 to 9.
            Assert.Equal((int)(0xa1d0c6e8u % 10), again.NextRange(9, 0));
        }

        [Fact]
        public void CrossPlatformRandStoresAndRestoresItsPlace()
        {
            var rand = new CrossPlatformRand(5);
            rand.Next();
            rand.storeSeed();
            var a = rand.NextRange(1L, 1000000L);
            rand.restoreSeed();
            Assert.Equal(a, rand.NextRange(1L, 1000000L));
            Assert.True(rand.ChancePercent(100));
            Assert.Equal(5, rand.GetBaseSeed());
        }

        [Fact]
        public void CrossMonoRandIsA48BitLcg()
        {
            const long a = 0x5DEECE66DL, mask = 0xFFFFFFFFFFFF;
            long s1 = (12345L * a + 11) & mask, s2 = (s1 * a + 11) & mask;
            // Takes the top 26 bits of the first 48-bit state and the top 27 of the second, 53
            // bits in all, and divides by 2^53 to get a double in [0, 1).
            double d = (((s1 >> 22) << 27) + (s2 >> 21)) / (double)(1L << 53);
            var rand = new CrossMonoRand(12345);
            // NextRange(1, 6) scales that double over six values and floors it, so the result lies
            // in 1 to 6 inclusive.
            Assert.Equal((int)System.Math.Floor(1 + 6 * d), rand.NextRange(1, 6));
        }

        [Fact]
        public void CrossMonoRandRangeIsInclusiveAndRestorable()
        {
            var rand = new CrossMonoRand(3);
            var seen = new bool[4];
            for (int i = 0; i < 200; i++)
            {
                int v = rand.NextRange(3, 1); // ends given in either order
                Assert.InRange(v, 1, 3);
                seen[v] = true;
            }
            Assert.True(seen[1] && seen[2] && seen[3]);
            rand.StoreSeed();
            long x = rand.NextRange(10L, 20L);
            Assert.False(rand.IsRandPercent(-1));
            rand.RestoreSeed();
            // Restoring returns to the stored place, so the same range value comes again whatever
            // was drawn after the store.
            Assert.Equal(x, rand.NextRange(10L, 20L));
        }
    }
}
