/*
 * Read-only view of an inventory item: identity and text, set and template ids, potential split
 * into total, base, boost and enhance parts, levels, real and fake amounts, orb and part flags,
 * quality, slot and effect. Its methods report usability, wearability and equip state, and
 * CompareTo orders two items by a chosen InventorySort.
 */
namespace Questland
{
    public interface IItemModel
    {
        long ID { get; }
        string Name { get; }
        string Description { get; }
        uint WearableSetID { get; }
        uint TemplateID { get; }
        float TotalPotential { get; }
        int Potential { get; }
        float BoostPotential { get; }
        float EnhancePotential { get; }
        int Level { get; }
        int Amount { get; }
        int FakeAmount { get; }
        int BoostLevel { get; }
        int EnhanceLevel { get; }
        bool IsOrb { get; }
        bool IsPart { get; }
        GearItem.ItemQuality Quality { get; }
        GearItem.EquipSlot Slot { get; }
        GearItem.ItemEffect Effect { get; }

        GearItem.StatType GetOrbType();

        bool IsUsable();

        bool IsWearable();

        bool IsEquippedAnywhere();

        int GetQualityColorIndex();

        bool IsAbleToDivide();

        float GetBattleEventMultiplier();

        int CompareTo(IItemModel item, InventorySort sortType);
    }
}
