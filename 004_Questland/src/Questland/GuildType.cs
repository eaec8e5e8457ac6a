/*
 * Flags enum whose Public and Private bits can be combined with bitwise or.
 */
using System;

namespace Questland
{
    [Flags]
    public enum GuildType
    {
        Public = 0x01,
        Private = 0x02
    }
}
