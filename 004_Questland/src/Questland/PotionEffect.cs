/*
 * Holds one potion effect: the stat type it changes, its value and its expiry in seconds, each set
 * only in the constructor.
 */
using System;

namespace Questland
{
    public class PotionEffect
    {
        public PotionEffect(GearItem.StatType type, int expireTimeSec, int value)
        {
            Type = type;
            ExpireTimeSec = expireTimeSec;
            Value = value;
        }

        public GearItem.StatType Type { get; private set; }
        public int ExpireTimeSec { get; private set; }
        public int Value { get; private set; }
    }
}
