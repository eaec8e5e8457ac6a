/*
 * Lists item qualities as sbyte values numbered 0 (Unknown) to 10 (RelicPlus) without gaps, so
 * numeric comparisons follow declaration order.
 */
namespace Stone.DataFormat
{
    public enum ItemQuality : sbyte
    {
        Unknown = 0,
        Common = 1,
        Uncommon = 2,
        Rare = 3,
        Epic = 4,
        Legendary = 5,
        LegendaryPlus = 6,
        Artifact = 7,
        ArtifactPlus = 8,
        Relic = 9,
        RelicPlus = 10,
    }
}
