/*
 * Tracks which item templates the hero has discovered for the item index, and which of them the
 * player has already seen. Discovered IDs come from two sources. One is the server's "hero_index"
 * list, which replaces the local sets on each create or update. The other is RefreshItems, which
 * adds the hero's items and any schemes complete enough to combine. Only wearable or glyph
 * templates that are visible in the index are kept, and each is also filed under a WearableType
 * tab. Seen IDs live in GameplaySettings, and HasNew* checks compare them with the discovered
 * sets. Initialize must be called to react to inventory changes.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Zenject;

namespace Questland
{
    public class ItemsIndex
    {
        /// <summary>
        /// Starts true so the first RefreshItems does its work.
        /// </summary>
        private bool _itemsDataChanged = true;
        /// <summary>
        /// Every indexable template ID found so far; glyph templates also go into _discoveredOrbs.
        /// </summary>
        private readonly HashSet<uint> _discoveredItems = new HashSet<uint>();
        private readonly HashSet<uint> _discoveredOrbs = new HashSet<uint>();
        /// <summary>
        /// Has a set for every WearableType value, refilled by Clear. This is why indexing by type
        /// never misses a key.
        /// </summary>
        private readonly Dictionary<WearableType, HashSet<uint>> _discoveredItemsWithTypes;
        private ItemTemplateData[] _allItemsToIndex;
        private HashSet<uint> _allItemsToIndexIds;
        public ItemTemplateData[] AllItemsToIndex
        {
            get
            {
                if (_allItemsToIndex == null)
                {
                    // Built once from templates flagged VisibleInIndex, and rebuilt after Clear
                    // resets it.
                    _allItemsToIndex = GameMaster.World.ItemTemplates.Data.DictContainer.Values.Where(x => x.VisibleInIndex).ToArray();
                }
                return _allItemsToIndex;
            }
        }
        public HashSet<uint> AllItemsToIndexIds
        {
            get
            {
                // Built once from AllItemsToIndex and then kept.
                if (_allItemsToIndexIds == null)
                {
                    _allItemsToIndexIds = new HashSet<uint>();
                    for (int i = 0; i < AllItemsToIndex.Length; i++)
                    {
                        _allItemsToIndexIds.Add(AllItemsToIndex[i].ID);
                    }
                }
                return _allItemsToIndexIds;
            }
        }

        private const string HERO_INDEX = "hero_index";

        private readonly IDataRoot _root;

        public QLIndexItemFrameSettings FrameSettings { get; private set; }

        [Inject]
        public ItemsIndex(IDataRoot root)
        {
            _root = root;
            InitializeRoot();
            // Must exist before Clear, because Clear fills it with one set per WearableType.
            _discoveredItemsWithTypes = new Dictionary<WearableType, HashSet<uint>>();
            Clear();
            FrameSettings = Resources.Load<QLIndexItemFrameSettings>("Prefabs/GUI/General/IndexItemFrameSettings");
        }

        public void Initialize()
        {
            GameMaster.Events.AddDelegate(
                GameEventType.HeroInventoryChanged,
                OnHeroInventoryChange
            );
        }

        private void OnHeroInventoryChange(GameEvent gameEvent)
        {
            _itemsDataChanged = true;
            RefreshItems();
        }

        private void InitializeRoot()
        {
            // Server create and update events for "hero_index" both rebuild the discovered sets
            // through OnDataReceived.
            _root.Policies.Add(DataRoot.CreatePolicyPath(HERO_INDEX), new DataEntity.Policy(
                new DataEntity.Policy.ExecuteOnUpdate(OnDataReceived),
                new DataEntity.Policy.ExecuteOnCreate(OnDataReceived))
            );
        }

        private void OnDataReceived()
        {
            // Clearing first means the server list replaces local discoveries. Items added by an
            // earlier refresh return only on the next RefreshItems that runs.
            Clear();
            var entity = new DataEntity.InterEntity(false, "data", HERO_INDEX);
            var templateIDs = entity.GetMyChildren(x => x.Value<uint>());
            AddDiscoveredTemplateIDs(templateIDs);
        }

        public bool HasBeenDiscovered(uint itemTemplateID)
        {
            return _discoveredItems.Contains(itemTemplateID);
        }

        private void AddDiscoveredTemplateIDs(IEnumerable<uint> templateIDs)
        {
            // IDs that have no template are dropped before filtering.
            AddDiscoveredItems(templateIDs.Select(x => GameMaster.World.ItemTemplates.GetTemplate(x))
                .Where(x => x != null).Select(x => x.Data));
        }

        private void AddDiscoveredItems(IEnumerable<GearItem> items)
        {
            AddDiscoveredItems(items.Select(x => x.Data.TemplateData));
        }

        /// <summary>
        /// A template is kept only if it is non-null, goes in a wearable or glyph slot, and is
        /// listed in the index. HashSet.Add returns false for IDs already known, so only new IDs
        /// are filed by type. Only new IDs make this batch raise ItemsIndexSeenChanged, once, on
        /// the next frame.
        /// </summary>
        private void AddDiscoveredItems(IEnumerable<ItemTemplateData> items)
        {
            bool foundNew = false;
            foreach (var tmpl in items)
            {
                if (tmpl == null)
                {
                    continue;
                }
                var templateID = tmpl.ID;
                var slot = tmpl.Slot;
                if ((!GearItem.IsWearableSlot(slot) && slot != GearItem.EquipSlot.Glyphs) )
                {
                    continue;
                }

                if (!AllItemsToIndexIds.Contains(templateID))
                {
                    continue;
                }

                if (_discoveredItems.Add(templateID))
                {
                    foundNew = true;
                    var orbType = GearItem.StatType.Unknown;
                    if (slot == GearItem.EquipSlot.Glyphs)
                    {
                        _discoveredOrbs.Add(templateID);
                        // Glyphs are split into tabs by the stat type of their orb.
                        orbType = (tmpl.Stats.OrbType);
                    }
                    WearableType type = WearableTypeHelper.GetIndexType(slot, orbType);
                    _discoveredItemsWithTypes[type].Add(templateID);
                }
            }
            if (foundNew)
            {
                GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
            }
        }

        public void Clear()
        {
            _discoveredItems.Clear();
            _discoveredOrbs.Clear();
            ClearItemsWithTypes();
            _allItemsToIndex = null;
        }

        private void ClearItemsWithTypes()
        {
            var wearableList = Enum.GetValues(typeof(WearableType));
            var list = new List<WearableType>();
            foreach (WearableType item in wearableList)
            {
                list.Add(item);
            }

            var types = list.ToArray();
            _discoveredItemsWithTypes.Clear();

            for (int i = 0; i < types.Length; i++)
            {
                _discoveredItemsWithTypes.Add(types[i], new HashSet<uint>());
            }
        }

        /// <summary>
        /// A level-1 hero always forces a refresh. Otherwise the method does nothing unless data
        /// changed or force is set. Even when data has changed, the scan runs only on the World or
        /// ItemsIndex screen. Elsewhere the changed flag stays true, so a later call on one of
        /// those screens does the scan.
        /// </summary>
        public void RefreshItems(bool force = false)
        {
            if (GameMaster.Hero != null && GameMaster.Hero.Stats != null && GameMaster.Hero.Stats.Level == 1)
            {
                force = true;
            }
            if (!_itemsDataChanged && !force)
            {
                return;
            }

            bool refresh = force;
            var currentScreen = GameMaster.Switcher.CurrentScreen;
            switch (currentScreen)
            {
                case SceneSwitcher.GameplayScreen.World:
                case SceneSwitcher.GameplayScreen.ItemsIndex:
                    refresh = true;
                    break;
            }
            if (refresh)
            {
                using (ProfilerFactory.GetAndStartProfiler("ItemsIndex_RefreshItems"))
                {
                    AddDiscoveredItems(GameMaster.World.Items.GetAllHeroItems());
                    AddDiscoveredTemplateIDs(GetAllFullItemsFromParts());
                }
                _itemsDataChanged = false;
            }
        }

        /// <summary>
        /// Yields lazily the template ID that each scheme combines into, once its Amount reaches
        /// PartsRequiredCount. For example, 10 parts of a scheme that needs 10 yields its ID, while
        /// 9 yields nothing. Schemes with no combine template are skipped.
        /// </summary>
        private IEnumerable<uint> GetAllFullItemsFromParts()
        {
            var schemes = GameMaster.World.Hero.Gear.GetInventoryItemsByType(InventoryType.Schemes);
            for (int i = 0, count = schemes.Count; i < count; i++)
            {
                var item = schemes[i];
                if (item.Amount >= item.PartsRequiredCount)
                {
                    var shardCombineItemTemplateID = item.ShardCombineItemTemplateID;
                    if (shardCombineItemTemplateID != null)
                    {
                        yield return shardCombineItemTemplateID.Value;
                    }
                }
            }
        }

        public void MarkItemAsSeen(uint templateID)
        {
            MarkItemsAsSeen(new HashSet<uint>(new[] {templateID}));
        }

        /// <summary>
        /// Marks the ID in the flat seen list, and also adds it to the per-type seen list. The flat
        /// list only takes IDs that are already discovered; the per-type list adds the ID whether
        /// or not it is discovered. ItemsIndexSeenChanged is raised twice, once here and once in
        /// MarkItemsAsSeen.
        /// </summary>
        public void MarkItemAsSeen(uint templateID, WearableType type)
        {
            MarkItemAsSeen(templateID);
            var itemsIndex = Di.Resolve<ItemsIndex>();
            itemsIndex.IntializeItemsIndexSeenItemsType();
            GameplaySettings.ItemsIndexSeenItemsType.ModifyInPlace(x =>
            {
                x[type].AddUnique(templateID);
            });
            GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
        }

        /// <summary>
        /// Only IDs already discovered are stored. For example, marking {5, 7} with discovered {5}
        /// and stored [3] saves 3 and 5 and ignores 7. The saved order follows the HashSet.
        /// </summary>
        public void MarkItemsAsSeen(HashSet<uint> ids)
        {
            GameplaySettings.ItemsIndexSeenItems.Modify(x =>
            {
                var setToMark = ids.ToArray();
                var existingInIndex = new HashSet<uint>(setToMark);
                existingInIndex.IntersectWith(_discoveredItems);
                var all = new HashSet<uint>(x);
                all.UnionWith(existingInIndex);
                return all.ToList();
            });
            GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
        }

        /// <summary>
        /// Initialization runs first so the per-type dictionary has an entry for the type before
        /// x[type] is read.
        /// </summary>
        private void MarkTabAsSeen(WearableType type)
        {
            IntializeItemsIndexSeenItemsType();
            GameplaySettings.ItemsIndexSeenItemsType.Modify(x =>
            {
                var all = new HashSet<uint>(x[type]);
                all.UnionWith(GetDiscoveredItems(type));
                x[type] = all.ToList();
                return x;
            });
            GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
        }

        public void MarkAllItemsAsSeen()
        {
            if (GameMaster.Hero == null)
            {
                return;
            }
            // The forced refresh makes the discovered sets current before the Items and Gear
            // inventory IDs are filtered against them. After that, every tab is marked, and each
            // step raises its own event.
            RefreshItems(true);
            var setToMark = new HashSet<uint>();
            foreach (var item in GameMaster.World.Items.GetInventoryItems(InventoryType.Items))
            {
                setToMark.Add(item.TemplateID);
            }
            foreach (var item in GameMaster.World.Items.GetInventoryItems(InventoryType.Gear))
            {
                setToMark.Add(item.TemplateID);
            }
            MarkItemsAsSeen(setToMark);

            var wearableList = Enum.GetValues(typeof(WearableType));
            foreach (WearableType item in wearableList)
            {
                MarkTabAsSeen(item);
            }
        }

        public bool HasBeenSeen(uint templateID)
        {
            var set = GameplaySettings.ItemsIndexSeenItems.Get();
            return set.Contains(templateID);
        }

        /// <summary>
        /// True when any discovered ID is missing from seenSet. An empty discovered set always
        /// gives false.
        /// </summary>
        public bool HasNewItems(IEnumerable<uint> seenSet)
        {
            return !_discoveredItems.IsSubsetOf(seenSet);
        }

        public bool HasNewOrbs(IEnumerable<uint> seenOrbs)
        {
            return !_discoveredOrbs.IsSubsetOf(seenOrbs);
        }

        public bool HasNewItems(IEnumerable<uint> seenSet, HashSet<uint> discoveredSet)
        {
            return !discoveredSet.IsSubsetOf(seenSet);
        }

        /// <summary>
        /// Returns the live set rather than a copy, so callers see later changes.
        /// </summary>
        public HashSet<uint> GetDiscoveredItems()
        {
            return _discoveredItems;
        }

        public HashSet<uint> GetDiscoveredOrbs()
        {
            return _discoveredOrbs;
        }

        public HashSet<uint> GetDiscoveredItems(WearableType itemType)
        {
            return _discoveredItemsWithTypes[itemType];
        }

        /// <summary>
        /// Runs only while the stored per-type dictionary is empty. It then adds an empty list for
        /// every WearableType value and saves the result.
        /// </summary>
        public void IntializeItemsIndexSeenItemsType()
        {
            var seenItemsByType = GameplaySettings.ItemsIndexSeenItemsType.Get();
            if (seenItemsByType.Count > 0)
            {
                return;
            }

            var wearableList = Enum.GetValues(typeof(WearableType));
            var list = new List<WearableType>();
            foreach (WearableType item in wearableList)
            {
                list.Add(item);
            }

            var types = list.ToArray();
            for (int i = 0; i < types.Length; i++)
            {
                seenItemsByType.Add(list[i], new List<uint>());
            }
            GameplaySettings.ItemsIndexSeenItemsType.Modify(x =>
            {
                return seenItemsByType;
            });
        }
    }

    public static class WearableTypeHelper
    {
        /// <summary>
        /// Non-glyph slots are cast by number, so WearableType must use the same numbers as
        /// EquipSlot for those slots. A glyph maps to a tab by its orb stat. Any other stat logs an
        /// error and falls back to Head.
        /// </summary>
        public static WearableType GetIndexType(GearItem.EquipSlot slot, GearItem.StatType orbType = GearItem.StatType.Unknown)
        {
            if (slot != GearItem.EquipSlot.Glyphs)
            {
                return (WearableType)slot;
            }

            switch (orbType)
            {
                case GearItem.StatType.Health:
                    return WearableType.HealthOrb;
                case GearItem.StatType.Attack:
                    return WearableType.AttackOrb;
                case GearItem.StatType.Defence:
                    return WearableType.DefenseOrb;
            }
            GLog.Error("Invalid IndexType!", " slot: ", slot, "orb type: ", orbType);
            return WearableType.Head;
        }
    }
}
