/*
 * Flags that choose which elements an item icon shows, combined with bitwise OR.
 */
using System;

namespace Questland
{
    [Flags]
    public enum QLItemIconElements
    {
        None                  = 0,
        InventoryFrame        = 1 << 1, // 2

        /// <summary>
        /// Level and PartsIcon share the value 4, so a combined value with either one set also
        /// tests as having the other.
        /// </summary>
        Level                 = 1 << 2, // 4
        PartsIcon             = 1 << 2, // 4

        Emblem                = 1 << 3, // 8

        Amount                = 1 << 4, // 16

        BoostLevel            = 1 << 5, // 32
        EnhanceLevel          = 1 << 6, // 64

        GearMultiplier        = 1 << 7, // 128
        OrbMultiplier         = 1 << 8, // 256

        MultiplierPreviewPos  = 1 << 9, // 512

        NewBadge              = 1 << 10, // 1024

        Price                 = 1 << 11, // 2048

        Selected              = 1 << 12, // 4096

        Loading               = 1 << 13, // 8192

        TalentAvailability    = 1 << 14, // 16384
    }
}
