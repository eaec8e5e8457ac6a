/*
 * Builds a table that maps icon pool types to capacities from several UI screens, then asks
 * PoolsManagerBehaviour to create each pool. This happens once per run and only when pooling is
 * enabled. The work is timed with one profiler milestone per pool. Screens that share a pool type
 * get the largest capacity any of them asked for, not the sum.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.FlowProfiler;

namespace Questland {
    public static class PoolsInitializer {
        /// <summary>
        /// Keyed by icon configuration. The value is the capacity later passed to
        /// PoolsManagerBehaviour.InitializeIconPool.
        /// </summary>
        private static readonly Dictionary<QLItemIcon.RemovableElement, int>
            CollectedItemIconPools = new Dictionary<QLItemIcon.RemovableElement, int>();

        private const int INVENTORY_ICONS_POOL_CAPACITY = 100;
        private const int INVENTORY_SLOT_WIDE_ICONS_POOL = 20;
        private const int EVENT_MILESTONE_ICONS_POOL_CAPACITY = 150;
        private const int ITEMS_INDEX_ICONS_POOL_CAPACITY = 100;

        private static bool _poolsInitialized;

        /// <summary>
        /// TryGetValue leaves currentCapacity at 0 for a new key, so the first call stores capacity
        /// unchanged. Later requests for the same key keep the maximum: 15 then 20 stores 20, and
        /// 20 then 15 keeps 20.
        /// </summary>
        private static void AddIconsPoolType(QLItemIcon.RemovableElement iconPoolType, int capacity) {
            int currentCapacity;
            CollectedItemIconPools.TryGetValue(iconPoolType, out currentCapacity);
            CollectedItemIconPools[iconPoolType] = Math.Max(capacity, currentCapacity);
        }

        public static void InitializeAllPools() {
            // The flag set just below turns every later call into a no-op, even when a pool failed
            // to initialize along the way.
            if (!GameMaster.Flags.IsUsingPoolingSystem || _poolsInitialized) {
                return;
            }

            //Collect all pools to one dictionary
            _poolsInitialized = true;
            
            AddIconsPoolType(QLInventoryPanelBehaviour.IconPoolType, INVENTORY_ICONS_POOL_CAPACITY);
            AddIconsPoolType(ChooseGiftPopupSlotBehaviour.IconsPoolType, 15);
            AddIconsPoolType(SendGiftSlotBehaviour.IconsPoolType, 15);
            AddIconsPoolType(PerksPerLevelSlotBehaviour.IconsPoolType, 12);

            // Both wide-slot pool types get the same capacity. If either key equals a key already
            // added, the larger of the two capacities wins.
            AddIconsPoolType(QLInventorySlotWide.IconsPoolType, INVENTORY_SLOT_WIDE_ICONS_POOL);
            AddIconsPoolType(QLInventorySlotWide.IconOrbspoolType, INVENTORY_SLOT_WIDE_ICONS_POOL);
            AddIconsPoolType(EventMilestoneBehaviour.IconsPool, EVENT_MILESTONE_ICONS_POOL_CAPACITY);

            AddIconsPoolType(NewPartsInventoryPanelSlot.ItemIconPoolType, INVENTORY_ICONS_POOL_CAPACITY);

            // Pools are created in dictionary enumeration order. Each milestone label carries the
            // enum's integer value, so profiler entries can be matched back to pool types.
            Flows.GetPoolInitializerProfiler().Start();
            foreach (var poolType in CollectedItemIconPools) {
                PoolsManagerBehaviour.InitializeIconPool(poolType.Key, poolType.Value);

                Flows.GetPoolInitializerProfiler().SetMilestone("Initialized_Icons_Pool_Flag_" + (int)poolType.Key);
            }
            Flows.GetPoolInitializerProfiler().End();            
        }
    }
}
