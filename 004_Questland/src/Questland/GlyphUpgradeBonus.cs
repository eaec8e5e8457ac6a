/*
 * Two parallel enums with identical members, Unknown as the zero default, then Normal and Super,
 * for glyph and item upgrade bonuses.
 */
using UnityEngine;

namespace Questland
{
    public enum GlyphUpgradeBonus
    {
        Unknown,
        Normal,
        Super
    }

    public enum ItemUpgradeBonus
    {
        Unknown,
        Normal,
        Super
    }
}
