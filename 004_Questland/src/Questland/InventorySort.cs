/*
 * Sort orders for inventory lists and the kinds of inventory; None comes after every real sort
 * key.
 */
namespace Questland
{
    public enum InventorySort
    {
        Rarity,
        Price,
        Level,
        Type,
        EnhanceLevel,
        LowestLevelFirst,
        Amount,
        Boost,
        EnhancePopup,
        FromServer,
        Potential,
        PartsType,
        PartsAmount,
        StatHealth,
        StatAttack,
        StatDefence,
        StatMagic,
        BattleEventMultiplier,

        /* Should always be last! */
        None
    }

    /// <summary>
    /// Kinds of inventory, with Unknown as the zero default.
    /// </summary>
    public enum InventoryType
    {
        Unknown,
        Gear,
        Items,
        Glyphs,
        Schemes,
        Pets
    }
}
