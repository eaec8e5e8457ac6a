/*
 * Flag bits that record where an item came from, combinable with bitwise or.
 */
using System;

namespace Questland
{
    [Flags]
    public enum ItemOrigin
    {
        Unknown = 0,
        /// <summary>
        /// Bits start at 1 &lt;&lt; 1, so the value 1 is unused and Unknown is 0; for example,
        /// Quest | Battle is 128 + 256 = 384.
        /// </summary>
        Deleted = 1 << 1,
        Hero = 1 << 2,
        ItemShop = 1 << 3,
        SecretShop__UNUSED = 1 << 4,
        DailyBonus = 1 << 5,
        LevelUp = 1 << 6,
        Quest = 1 << 7,
        Battle = 1 << 8,
        Chest = 1 << 9,
        PremiumShop = 1 << 10,
        StageReward = 1 << 11,
        DailyTasks = 1 << 12,
        Messages = 1 << 13,
        Tower = 1 << 14,
        MonthlyCard = 1 << 15,
        VipReward = 1 << 16,
        Event = 1 << 17,
        Ranking = 1 << 18,
    }
}
