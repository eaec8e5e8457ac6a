/*
 * Contract for an inventory item filter built from a category, minimum and maximum bounds for
 * upgrade, boost and enhance levels and for potential, and lists of acceptable sets, qualities,
 * slots and orb types. Bounds can be read and written through properties, or by ItemFilterType key
 * through SetValue and GetValueForType. The Filter overloads narrow lists of item models, lists of
 * GearItems or sets of ids, and IsMeetingRequirements tests a single item. Change listeners,
 * SaveData, Clear and the lock checks handle the filter's lifetime.
 */
using System.Collections.Generic;

namespace Questland
{
    public interface IItemFilter
    {
        ItemFilterCategory FilterCategory { get; set; }

        int MinimumUpgradeLevel { get; set; }

        int MinimumBoostLevel { get; set; }

        int MinimumEnhanceLevel { get; set; }

        int MinimumPotential { get; set; }

        int MaximumUpgradeLevel { get; set; }

        int MaximumBoostLevel { get; set; }

        int MaximumEnhanceLevel { get; set; }

        int MaximumPotential { get; set; }

        List<uint> AcceptableWearableSets { get; }

        List<GearItem.ItemQuality> AcceptableQualities { get; }

        List<GearItem.EquipSlot> AcceptableSlots { get; }

        List<GearItem.StatType> AcceptableOrbTypes { get; }

        /// <summary>
        /// Returns ItemFilterType flags, so several active requirements can be ORed into one value;
        /// for example, MinimumUpgradeLevel together with AcceptableSlots gives 0x02 | 0x200 =
        /// 0x202.
        /// </summary>
        ItemFilterType CurrentAcitveRequirements();

        bool IsMeetingRequirements(IItemModel item);

        List<IItemModel> Filter(List<IItemModel> itemsToFilter);

        HashSet<long> Filter(HashSet<long> items);

        List<GearItem> Filter(List<GearItem> items);

        int GetValueForType(ItemFilterType type);

        void AddRequiredWearableSet(uint wearableSetID);

        void RemoveRequiredWearableSet(uint wearableSetID);

        void AddRequiredQuality(GearItem.ItemQuality quality);

        void RemoveRequiredQuality(GearItem.ItemQuality quality);

        void AddRequiredEquipSlot(GearItem.EquipSlot slot);

        void RemoveRequiredEquipSlot(GearItem.EquipSlot slot);

        void AddRequiredStatType(GearItem.StatType stat);

        void RemoveRequiredStatType(GearItem.StatType stat);

        void SetValue(ItemFilterType filterType, int value);

        /// <summary>
        /// Minimum possible value is a value which always passes our condition.
        /// </summary>
        int GetMinimumPossibleValue(ItemFilterType filterType);

        /// <summary>
        /// Maximum possible value is a value which always passes our condition.
        /// </summary>
        int GetMaximumPossibleValue(ItemFilterType filterType);

        void SaveData();

        void AddOnItemFilterChangedListener(System.Action onFilterChanged);

        void RemoveAllOnItemFilterChangedListeners();

        bool IsFilterLocked(ItemFilterType type);

        void Clear();

        bool IsValueChangeLockedForType(ItemFilterType type);
    }
}
