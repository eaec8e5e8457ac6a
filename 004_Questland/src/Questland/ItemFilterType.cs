/*
 * Flag bits that name each filter requirement, one bit per value, so they combine with bitwise or.
 */
using System;

namespace Questland
{
    [Flags]
    public enum ItemFilterType
    {
        /// <summary>
        /// None is 0x01 rather than zero, so it is a real bit: a flags value of 0 matches no named
        /// member, and testing for None checks that bit.
        /// </summary>
        None = 0x01,
        MinimumUpgradeLevel = 0x02,
        MaximumUpgradeLevel = 0x04,
        MinimumEnhanceLevel = 0x08,
        MaximumEnhanceLevel = 0x10,
        MinimumBoostLevel = 0x20,
        MaximumBoostLevel = 0x40,
        AcceptableSets = 0x80,
        AcceptableQualities = 0x100,
        AcceptableSlots = 0x200,
        AcceptableOrbType = 0x400,
        MinimumPotential = 0x800,
        MaximumPotential = 0x1000
    }
}
