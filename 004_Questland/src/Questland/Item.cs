/*
 * Keeps the player's items and several derived caches in step: per-template counts, unequipped
 * inventory grouped by inventory type and slot, equipped items by place, docked glyphs by owning
 * slot, summed collection stats, and "new" markers. Every add, update or delete goes through
 * UpdateOrAddItem or RemoveItem, which update each cache before or after changing the base
 * container. The array caches are built lazily by the Create* methods and set back to null by
 * CleanCachedItems, so readers must call the matching Create* method first. The file also holds
 * the item template container, with a reverse "bonus items" index and an effect-to-template
 * lookup, and the saved craft filters.
 */
namespace Questland {
	using System.Collections.Generic;
	using Tornelia.Questland.Battle;
	using Tornelia.Stone.Extensions;
	using Tornelia.Stone.Network;

	public class Items : DictionaryMultiDataContainer<GearItem, ItemData> {
		/// <summary>
		/// Holds the Amount of the most recently added or changed item for each template; it is
		/// overwritten, not summed, so two stacks of one template report only the last stack's
		/// amount.
		/// </summary>
		private readonly Dictionary<uint, int> _templateItemsCount = new Dictionary<uint, int>();

		/// <summary>
		/// only wearable templates
		/// </summary>
		private readonly Dictionary<uint, int> _wearableTemplateItemsCount = new Dictionary<uint, int>();

		/// <summary>
		/// Only unequipped items; AddToInventoryCache drops an item from here as soon as it is
		/// equipped somewhere.
		/// </summary>
		private readonly Dictionary<long, GearItem> _inventoryItems = new Dictionary<long, GearItem>();
		/// <summary>
		/// Indexed by the integer value of InventoryType; null until CreateInventoryCacheContainers
		/// runs.
		/// </summary>
		private Dictionary<long, GearItem>[] _inventoryItemsTypes;
		/// <summary>
		/// Item IDs indexed by the integer value of EquipSlot; the same sets are handed out by
		/// GetInventoryItemsForSlot.
		/// </summary>
		private HashSet<long>[] _inventoryItemsBySlot;

		/// <summary>
		/// Summed collection stats in the order Health, Attack, Defence, Magic, as filled by
		/// RecalculateCollectionStats.
		/// </summary>
		private readonly int[] _collectionItemStats = new int[4];
		/// <summary>
		/// Docked glyphs keyed by the EquipSlot they are docked to (DockOwner), not by the glyph's
		/// own slot.
		/// </summary>
		private Dictionary<long, GearItem>[] _equippedOrbsBySlot;
		/// <summary>
		/// Indexed by the integer value of EquipedPlace; only Hero and the three collection places
		/// are ever filled.
		/// </summary>
		private Dictionary<long, GearItem>[] _equipped;

		private readonly HashSet<long> _newGears = new HashSet<long>();
		private readonly HashSet<long> _newOrbs = new HashSet<long>();
		private readonly HashSet<long> _newParts = new HashSet<long>();
		/// <summary>
		/// Set when a recalculation is asked for while multi-data adding is running, so one
		/// recalculation happens afterwards instead of one per item.
		/// </summary>
		private bool _needRecalculateCollectionStats;

		/// <summary>
		/// Runs the stat recalculation that was put off during multi-data adding, after the base
		/// rebuild has finished.
		/// </summary>
		protected override void Recreate() {
			base.Recreate();
			if (_needRecalculateCollectionStats) {
				_needRecalculateCollectionStats = false;
				RecalculateCollectionStats();
			}
		}

		public int ItemsCount() {
			return Data.DictContainer.Count;
		}

		/// <summary>
		/// Returns true only when the item was removed. A wearable item's Amount is never changed
		/// here; it is removed only when Amount plus the change is zero or less. For stackable
		/// items, Amount 3 with change -3 gives 0, so the count is written as 0 and then RemoveItem
		/// deletes both the key and the item.
		/// </summary>
		public bool ChangeItemAmount(GearItem item, int amountToChange) {
			if (item == null) return false;
			
			if (item.IsWearable()) {
				if (item.Data.Amount + amountToChange <= 0) {
					RemoveItem(item.ID);
					return true;
				}
				return false;
			}
			item.Data.Amount = item.Data.Amount + amountToChange;
			_templateItemsCount[item.Data.TemplateID] = item.Data.Amount;
			if (item.Data.Amount > 0) {
				return false;
			}

			RemoveItem(item.ID);
			return true;
		}

		/// <summary>
		/// Returns 0 with a warning for wearable templates, since those are counted per item in
		/// _wearableTemplateItemsCount, not by Amount.
		/// </summary>
		public int ItemAmount(uint templateID) {
			var itemTemplate = GameMaster.World.ItemTemplates.GetTemplateData(templateID);
			if (itemTemplate != null && GearItem.IsWearableSlot(itemTemplate.Slot)) {
				GLog.Warning("Cannot use this function for wearable items");
				return 0;
			}

			_templateItemsCount.TryGetValue(templateID, out var itemCount);
			return itemCount;
		}

		public int WearableAmount(uint templateID) {
			_wearableTemplateItemsCount.TryGetValue(templateID, out var itemCount);
			return itemCount;
		}

		/// <summary>
		/// Returns the first match in container order; with several stacks of one template, which
		/// one comes back follows that order.
		/// </summary>
		public GearItem FindItemByTemplateId(uint tplId) {
			foreach (var item in DictObjects.Each()) {
				if (item.Value.TemplateID == tplId) {
					return item.Value;
				}
			}
			return null;
		}

		public List<GearItem> FindItemsByTemplateId(uint tplId) {
			return FindItemsByTemplatesId(new List<uint> { tplId });
		}

		/// <summary>
		/// A null or empty list gives an empty list. List.Contains is a linear scan, so the cost is
		/// items times template IDs.
		/// </summary>
		public List<GearItem> FindItemsByTemplatesId(List<uint> templateIdS) {
			var items = new List<GearItem>(10);
			if (templateIdS == null || templateIdS.Count <= 0) {
				return items;
			}

			foreach (var item in DictObjects.Each()) {
				if (templateIdS.Contains(item.Value.TemplateID)) {
					items.Add(item.Value);
				}
			}

			return items;
		}

		/// <summary>
		/// The base container's path uses no event; callers that want ItemsChanged raised call
		/// UpdateOrAddItem directly.
		/// </summary>
		protected override bool AddOrUpdate(ItemData dataValue) {
			return UpdateOrAddItem(dataValue, false);
		}

		public bool UpdateOrAddItem(ItemData itemData, bool sendEvent = true) {
			if (itemData == null) {
				Log.Message(MessageType.Warning, "tryging to add or update null item");
				return false;
			}
			bool changed = false;
			switch (itemData.Origin) {
				case ItemOrigin.Unknown:
					Log.Message(MessageType.Warning, "unknown item origin, id: " + itemData.Id);
					break;
				case ItemOrigin.Messages:
					Log.Message(MessageType.Warning, "there shouldn't be any item with origin messages ");
					break;
				// A deletion clears every cache and the data but leaves changed false, so it
				// returns false and raises no ItemsChanged event.
				case ItemOrigin.Deleted:
					_templateItemsCount.Remove(itemData.TemplateID);
					RemoveWearableItem(itemData.TemplateID);
					// Unknown makes RemoveFromInventoryCache look the slot up from the template,
					// because only the raw data is at hand here.
					RemoveFromInventoryCache(itemData, GearItem.EquipSlot.Unknown);
					RemoveFromOrbCache(itemData.Id);
					RemoveFromEquippedCache(itemData.Id);
					
					RemoveData(itemData);
					RecalculateCollectionStats();
					break;
				default:
					_templateItemsCount[itemData.TemplateID] = itemData.Amount;
					// Must be read before base.AddOrUpdate, which creates the object and would
					// make every item look already present.
					bool isNewItem = this.GetItem(itemData.Id) == null;
					base.AddOrUpdate(itemData);
					var item = this.GetItem(itemData.Id);

					// Only a newly added wearable raises its template count by one, so the same
					// item arriving twice counts once.
					if (isNewItem && item.IsWearable()) {
						int itemCount;
						_wearableTemplateItemsCount.TryGetValue(itemData.TemplateID, out itemCount);
						_wearableTemplateItemsCount[itemData.TemplateID] = itemCount + 1;
					}
					
					// Both caches run on every update, so an item that moves between inventory and
					// an equip place leaves its old cache here.
					AddToInventoryCache(item);
					AddOrUpdateEquippedCache(item);
					RecalculateCollectionStats();

					switch (item.Slot) {
						case GearItem.EquipSlot.Glyphs:
							AddOrUpdateOrbCache(item);
							if (GameplaySettings.IsSessionNew(item.ID)) {
								_newOrbs.Add(item.ID);
							}
							break;
						case GearItem.EquipSlot.ExactShard:
							// A shard counts as new once enough parts are held to merge and it is
							// not yet in the saved merge-ready list; for example
							// PartsRequiredCount 10 with Amount 10 qualifies, Amount 9 does not.
							if (item.Amount >= item.PartsRequiredCount &&
							    !GameplaySettings.MergeReadyParts.Get().Contains(item.ID)) {
								_newParts.Add(item.ID);
							}
							break;
						case GearItem.EquipSlot.Head:
						case GearItem.EquipSlot.Chest:
						case GearItem.EquipSlot.Hands:
						case GearItem.EquipSlot.Legs:
						case GearItem.EquipSlot.Ring:
						case GearItem.EquipSlot.Amulet:
						case GearItem.EquipSlot.MainHand:
						case GearItem.EquipSlot.OffHand:
						case GearItem.EquipSlot.Pet:
						case GearItem.EquipSlot.Talisman:
							if (GameplaySettings.IsSessionNew(item.ID)) {
								_newGears.Add(item.ID);
							}
							break;
					}
					changed = true;
					break;
			}

			if (changed && sendEvent) {
				GameMaster.Events.Rise(GameEventType.ItemsChanged);
			}
			
			return changed;
		}
		
		/// <summary>
		/// Lowers the count by one but never below zero; the key stays in the dictionary at zero.
		/// </summary>
		private void RemoveWearableItem(uint templateID) {
			int itemCount;
			if (_wearableTemplateItemsCount.TryGetValue(templateID, out itemCount)) {
				if (itemCount > 0) {
					_wearableTemplateItemsCount[templateID] = itemCount - 1;
				}
			}
		}

		/// <summary>
		/// The item is first removed from every place, so moving it from Hero to Collection1 never
		/// leaves it in both; items in any other place are only removed.
		/// </summary>
		private void AddOrUpdateEquippedCache(GearItem item) {
			CreateEquippedItems();
			switch (item.EquippedOn) {
				case GearItem.EquipedPlace.Hero:
				case GearItem.EquipedPlace.Collection1:
				case GearItem.EquipedPlace.Collection2:
				case GearItem.EquipedPlace.Collection3:
					RemoveFromEquippedCache(item.ID);
					// Indexing by the enum value relies on EquipedPlace values running from zero
					// without gaps, as the array is sized by the value count.
					_equipped[(int)item.EquippedOn][item.ID] = item;
					return;
			}
			RemoveFromEquippedCache(item.ID);
		}

		/// <summary>
		/// Rebuilds the four totals from scratch rather than adjusting them. Each collection item
		/// adds its collection stat value to the total that the config assigns to its collection
		/// slot. For example, two Collection1 items in Attack slots worth 5 and 7 give an Attack
		/// total of 12. Places that map to CollectionsType.Unknown add nothing.
		/// </summary>
		public void RecalculateCollectionStats() {
			if (MultiDataAdding) {
				_needRecalculateCollectionStats = true;
				return;
			}
			CreateEquippedItems();
			ResetCollectionStats();
			for (int i = 0; i < _equipped.Length; i++) {
				foreach (var item in _equipped[i].Values) {
					switch (item.EquippedOn) {
						case GearItem.EquipedPlace.Hero:
						case GearItem.EquipedPlace.Collection1:
						case GearItem.EquipedPlace.Collection2:
						case GearItem.EquipedPlace.Collection3:
							break;
						default:
							continue;
					}
					var collectionType = HeroGear.GetCollectionByPlace(item.EquippedOn);
					if (collectionType == CollectionsType.Unknown) {
						continue;
					}
					var type = GameMaster.World.Config.GetCollectionSlotType(collectionType, item.CollectionSlot);
					var statValue = item.GetCollectionStatValue(null);
					switch (type) {
						case GearItem.StatType.Health:  // health
							_collectionItemStats[0] += statValue;
							break;
						case GearItem.StatType.Attack:  // attack
							_collectionItemStats[1] += statValue;
							break;
						case GearItem.StatType.Defence:  // defence
							_collectionItemStats[2] += statValue;
							break;
						case GearItem.StatType.Magic:  // magic
							_collectionItemStats[3] += statValue;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Stops at the first place that held the ID; AddOrUpdateEquippedCache keeps each item in
		/// at most one place.
		/// </summary>
		private void RemoveFromEquippedCache(long itemID) {
			if (_equipped == null) {
				return;
			}
			for (int i = 0; i < _equipped.Length; ++i) {
				if (_equipped[i].Remove(itemID)) {
					return;
				}
			}
		}

		/// <summary>
		/// An undocked glyph is dropped from all slots; a docked one is stored under its owner's
		/// slot index.
		/// </summary>
		private void AddOrUpdateOrbCache(GearItem item) {
			if (item.DockOwner == GearItem.EquipSlot.Unknown) {
				RemoveFromOrbCache(item.ID);
				return;
			}
			CreateEquippedOrbsBySlot();
			_equippedOrbsBySlot[(int)item.DockOwner][item.ID] = item;
		}

		/// <summary>
		/// Scans every slot with no early exit, because the glyph's owner slot is not passed in.
		/// </summary>
		private void RemoveFromOrbCache(long id) {
			if (_equippedOrbsBySlot == null) {
				return;
			}
			for (int i = 0; i < _equippedOrbsBySlot.Length; i++) {
				_equippedOrbsBySlot[i].Remove(id);
			}
		}

		public int NewGearsCount() {
			return _newGears.Count;
		}

		public int NewOrbsCount() {
			return _newOrbs.Count;
		}

		public int NewPartsCount() {
			return _newParts.Count;
		}

		/// <summary>
		/// Gear and glyph markers share one call, so both sets are cleared for the ID whichever one
		/// holds it.
		/// </summary>
		public void MarkGearAndOrbSeen(long itemID) {
			_newGears.Remove(itemID);
			_newOrbs.Remove(itemID);
		}

		public void MarkPartsSeen(long itemID) {
			_newParts.Remove(itemID);
		}

		/// <summary>
		/// Setting the array caches to null makes the Create* methods rebuild them empty on next
		/// use; the collection stats are zeroed by CreateEquippedItems at that point.
		/// </summary>
		private void CleanCachedItems() {
			_templateItemsCount.Clear();
			_wearableTemplateItemsCount.Clear();
			_inventoryItems.Clear();
			_inventoryItemsTypes = null;
			_inventoryItemsBySlot = null;
			_equippedOrbsBySlot = null;
			_newOrbs.Clear();
			_newGears.Clear();
			_newParts.Clear();
			_equipped = null;
		}

		/// <summary>
		/// Caches are cleared before the base data so no cache entry outlives its item.
		/// </summary>
		public override void Clean() {
			CleanCachedItems();
			base.Clean();
		}

		public override void RemoveAllObjects() {
			CleanCachedItems();
			base.RemoveAllObjects();
		}

		public bool IsAnyGiftAvailable {
			get {
				var giftList = GetAllGifts();
				return giftList != null && giftList.Count > 0;
			}
		}

		/// <summary>
		/// Copies the Items inventory and then drops non-gifts walking backwards, so RemoveAt never
		/// shifts an index still to be visited.
		/// </summary>
		public List<GearItem> GetAllGifts() {
			var giftList = new List<GearItem>(10);
			var itemList = GetInventoryItems(InventoryType.Items);
			if (itemList != null)
				giftList.AddRange(itemList);

			for (int i = giftList.Count - 1; i >= 0; i--) {
				if (!giftList[i].IsGift) {
					giftList.RemoveAt(i);
				}
			}

			return giftList;
		}

		/// <summary>
		/// Returns null when the ID is unknown.
		/// </summary>
		public GearItem GetItem(long id) {
			GearItem i;
			DictObjects.TryGetValue(id, out i);
			return i;
		}

		/// <summary>
		/// IDs of zero or less are rejected. Cache cleanup runs only when the object exists, while
		/// RemoveByKey always runs. The item's own slot is passed, so no template lookup is needed.
		/// </summary>
		public bool RemoveItem(long id) {
			if (id <= 0) {
				return false;
			}
			GearItem item;
			DictObjects.TryGetValue(id, out item);
			if (item != null) {
				_templateItemsCount.Remove(item.TemplateID);
				RemoveWearableItem(item.TemplateID);
				RemoveFromInventoryCache(item.Data, item.Slot);
				if (item.IsOrb) {
					RemoveFromOrbCache(item.ID);
				}
				RemoveFromEquippedCache(item.ID);
				RecalculateCollectionStats();
			}
			return RemoveByKey(id);
		}

		/// <summary>
		/// Scans all items, equipped or not; the initial capacity of 50 does not limit the result.
		/// </summary>
		public List<GearItem> GetItems(GearItem.EquipSlot slot) {
			var list = new List<GearItem>(50);
			foreach (var item in DictObjects.Values) {
				if (item.Slot == slot) {
					list.Add(item);
				}
			}
			return list;
		}

		public IEnumerable<GearItem> GetAllItems() {
			return DictObjects.Values;
		}

		/// <summary>
		/// Takes Hero, Collection1 and Collection2; Collection3 items are not included. 29 is only
		/// the starting capacity.
		/// </summary>
		public List<GearItem> GetEquippedOnHeroAndCollections() {
			CreateEquippedItems();
			var fullList = new List<GearItem>(29);
			fullList.AddRange(_equipped[(int)GearItem.EquipedPlace.Hero].Values);
			fullList.AddRange(_equipped[(int)GearItem.EquipedPlace.Collection1].Values);
			fullList.AddRange(_equipped[(int)GearItem.EquipedPlace.Collection2].Values);
			return fullList;
		}

		/// <summary>
		/// Template IDs go into a set, so two equipped copies of one template appear once.
		/// </summary>
		public HashSet<uint> GetEquippedOnHeroAndCollectionHashSet() {
			var equipped = GetEquippedOnHeroAndCollections();
			var hashed = new HashSet<uint>();
			for (int i = 0; i < equipped.Count; i++) {
				hashed.Add(equipped[i].TemplateID);
			}
			return hashed;
		}

		public List<GearItem> GetEquippedInCollections() {
			CreateEquippedItems();
			var list = new List<GearItem>(20);
			list.AddRange(_equipped[(int)GearItem.EquipedPlace.Collection1].Values);
			list.AddRange(_equipped[(int)GearItem.EquipedPlace.Collection2].Values);
			return list;
		}

		/// <summary>
		/// Sized by the count of EquipedPlace values; stats are zeroed together with the new empty
		/// caches, since there is nothing left to sum.
		/// </summary>
		private void CreateEquippedItems() {
			if (_equipped != null) {
				return;
			}
			int count = System.Enum.GetValues(typeof(GearItem.EquipedPlace)).Length;
			_equipped = new Dictionary<long, GearItem>[count];
			for (int i = 0; i < _equipped.Length; i++) {
				_equipped[i] = new Dictionary<long, GearItem>();
			}
			ResetCollectionStats();
		}

		private void ResetCollectionStats() {
			_collectionItemStats[0] = 0;
			_collectionItemStats[1] = 0;
			_collectionItemStats[2] = 0;
			_collectionItemStats[3] = 0;
		}

		/// <summary>
		/// 0 - Health, 1 - Attack, 2 - Defence, 3 - Magic
		/// </summary>
		/// <param name="statType"></param>
		/// <returns></returns>
		public int GetAllCollectionsStat(GearItem.StatType statType) {
			// Creating the caches first makes a read before any item arrives return 0 instead of a
			// stale total.
			CreateEquippedItems();
			switch (statType) {
				case GearItem.StatType.Health:
					return _collectionItemStats[0];
				case GearItem.StatType.Attack:
					return _collectionItemStats[1];
				case GearItem.StatType.Defence:
					return _collectionItemStats[2];
				case GearItem.StatType.Magic:
					return _collectionItemStats[3];
				default:
					return 0;
			}
		}

		public IEnumerable<GearItem> GetEquippedItems(GearItem.EquipedPlace equipPlace) {
			CreateEquippedItems();
			var items = _equipped[(int)equipPlace];
			return items?.Values;
		}

		/// <summary>
		/// InventoryType.Unknown means all unequipped items; any other type reads its own group.
		/// </summary>
		public IEnumerable<GearItem> GetInventoryItems(InventoryType type = InventoryType.Unknown) {
			CreateInventoryCacheContainers();
			return type == InventoryType.Unknown ? _inventoryItems.Values : _inventoryItemsTypes[(int)type].Values;
		}

		/// <summary>
		/// As an iterator, the caches are created only when enumeration starts. It yields
		/// inventory, then Hero, Collection1 and Collection2. Adding or removing items while
		/// enumerating changes these dictionaries, which makes the enumeration throw.
		/// </summary>
		public IEnumerable<GearItem> GetAllHeroItems()
		{
			CreateInventoryCacheContainers();
			foreach (var item in _inventoryItems.Values) {
				yield return item;
			}
			CreateEquippedItems();
			var equipped = _equipped[(int)GearItem.EquipedPlace.Hero];
			foreach (var item in equipped.Values) {
				yield return item;
			}
			equipped = _equipped[(int)GearItem.EquipedPlace.Collection1];
			foreach (var item in equipped.Values) {
				yield return item;
			}
			equipped = _equipped[(int)GearItem.EquipedPlace.Collection2];
			foreach (var item in equipped.Values) {
				yield return item;
			}
		}

		private void AddToInventoryCache(GearItem item) {
			CreateInventoryCacheContainers();
			// Any equip place other than None takes the item out of the inventory caches instead
			// of adding it.
			if (item.EquippedOn != GearItem.EquipedPlace.None) {
				RemoveFromInventoryCache(item.Data, item.Slot);
				return;
			}
			_inventoryItems[item.ID] = item;
			_inventoryItemsTypes[(int)item.GetInventoryType()][item.ID] = item;
			_inventoryItemsBySlot[(int)item.Slot].Add(item.ID);
		}

		private void RemoveFromInventoryCache(ItemData data, GearItem.EquipSlot slot) {
			CreateInventoryCacheContainers();
			// When the main inventory map did not hold the ID, the grouped caches and "new"
			// markers are left as they are.
			if (!_inventoryItems.Remove(data.Id)) {
				return;
			}
			// Callers that only have item data pass Unknown, and the slot comes from the template;
			// a missing template gives an invalid template object, so Unknown stays in use.
			if (slot == GearItem.EquipSlot.Unknown) {
				var itemTemplate = GameMaster.World.ItemTemplates.GetTemplateData(data.TemplateID);
				slot = itemTemplate != null ? itemTemplate.Slot : GearItem.EquipSlot.Unknown;
			}
			_inventoryItemsTypes[(int)GearItem.GetInventoryType(slot)].Remove(data.Id);
			_inventoryItemsBySlot[(int)slot].Remove(data.Id);
			_newGears.Remove(data.Id);
			_newOrbs.Remove(data.Id);
			_newParts.Remove(data.Id);
		}

		private void CreateInventoryCacheContainers() {
			if (_inventoryItemsTypes == null) {
				// Per-type groups are sized from the InventoryType values and per-slot sets from
				// the EquipSlot names; both give one entry per enum member.
				var size = System.Enum.GetValues(typeof(InventoryType)).Length;
				_inventoryItemsTypes = new Dictionary<long, GearItem>[size];
				for (int i = 0, count = _inventoryItemsTypes.Length; i < count; i++) {
					_inventoryItemsTypes[i] = new Dictionary<long, GearItem>(100);
				}
			}
			if (_inventoryItemsBySlot == null) {
				_inventoryItemsBySlot = new HashSet<long>[System.Enum.GetNames(typeof(GearItem.EquipSlot)).Length];
				for (int i = 0; i < _inventoryItemsBySlot.Length; i++) {
					_inventoryItemsBySlot[i] = new HashSet<long>();
				}
			}
		}

		/// <summary>
		/// Searches only unequipped items and returns the first one with the effect, or null.
		/// </summary>
		public GearItem GetInventoryItem(GearItem.ItemEffect effect) {
			var items = GetInventoryItems();
			foreach (var item in items) {
				if (item.Effect == effect) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the cache's own set, not a copy, so a caller that changes it changes the cache.
		/// </summary>
		public HashSet<long> GetInventoryItemsForSlot(GearItem.EquipSlot slot) {
			CreateInventoryCacheContainers();
			return _inventoryItemsBySlot[(int)slot];
		}

		/// <summary>
		/// Returns a copy, so callers may change the list without touching the cache.
		/// </summary>
		public List<GearItem> GetDockedGlyphs(GearItem.EquipSlot slot) {
			CreateEquippedOrbsBySlot();
			return new List<GearItem>(_equippedOrbsBySlot[(int)slot].Values);
		}

		public List<GearItem> GetAllDockedGlyphs() {
			CreateEquippedOrbsBySlot();
			var glyphs = new List<GearItem>(27);
			for (int i = 0; i < _equippedOrbsBySlot.Length; ++i) {
				glyphs.AddRange(_equippedOrbsBySlot[i].Values);
			}
			return glyphs;
		}

		/// <summary>
		/// Compares template IDs, so any docked copy of the template counts.
		/// </summary>
		public bool IsDockedGlyphs(uint templateID) {
			CreateEquippedOrbsBySlot();
			for (int i = 0; i < _equippedOrbsBySlot.Length; i++) {
				foreach (var item in _equippedOrbsBySlot[i].Values) {
					if (item.TemplateID == templateID) {
						return true;
					}
				}
			}
			return false;
		}

		private void CreateEquippedOrbsBySlot() {
			if (_equippedOrbsBySlot != null) {
				return;
			}
			_equippedOrbsBySlot = new Dictionary<long, GearItem>[System.Enum.GetNames(typeof(GearItem.EquipSlot)).Length];
			for (int i = 0; i < _equippedOrbsBySlot.Length; ++i) {
				_equippedOrbsBySlot[i] = new Dictionary<long, GearItem>(10);
			}
		}

		/// <summary>
		/// Records match only when ID, owner and origin are all equal, so a change of owner or
		/// origin makes them differ.
		/// </summary>
		protected override bool AreSame(ItemData a, ItemData b) {
			return a.Id == b.Id && a.Owner == b.Owner && a.Origin == b.Origin;
		}

		protected override GearItem Create(ItemData data) {
			return DataObject<ItemData>.Create<GearItem>(data);
		}

		protected override long DataKey(ItemData data) {
			return data.Id;
		}
	}

	public class PassiveEffectDescription : DataObject<PassiveEffectDescriptionData> {

		public PassiveEffectType Effect => Data.Effect;
		public string Name => Data.Name;
		public string Format => Data.Format;
		public string Description => Data.Description;
	}

	[System.Serializable]
	public class PassiveSkill : DataObject<PassiveSkillData> {
		public string Name => Data.Name;
		public string Description => Data.Description;
		/// <summary>
		/// A skill needs both an effect and a trigger other than none to count as valid.
		/// </summary>
		public bool IsValid => Data.EffectType != PassiveEffectType.NONE && Data.TriggerType != PassiveTriggerType.None;
		public PassiveEffectType Effect => Data.EffectType;
		public PassiveTriggerType TriggerType => Data.TriggerType;
	}

	public class ItemTemplate : DataObject<ItemTemplateData> {
		public uint ID => Data.ID;
	}

	public class ItemTemplates : DictionaryMultiDataContainer<ItemTemplate, ItemTemplateData> {
		/// <summary>
		/// Never returns null: a missing template gives a new data object with Valid false, logged
		/// as an error for non-zero IDs and as info for zero.
		/// </summary>
		public ItemTemplateData GetTemplateData(uint id) {
			if (DictObjects.TryGetValue(id, out var t)) {
				return t.Data;
			}
			if (id > 0) {
				GLog.Error($"cannot find item template: {id}", GameMaster.World.StaticData.GetLogs());
			}
			else {
				GLog.Info("item template id is zero");
			}
			return new ItemTemplateData { Valid = false };
		}

		public bool HasTemplate(uint id) {
			return DictObjects.ContainsKey(id);
		}

		public ItemTemplate GetTemplate(uint id) {
			DictObjects.TryGetValue(id, out var template);
			return template;
		}

		/// <summary>
		/// Finds the template whose PartsCombinedItem produces the given template, that is, the
		/// parts template for a combined item.
		/// </summary>
		public ItemTemplate FindPartForTemplateID(uint templateID) {
			foreach (var item in DictObjects.Each()) {
				var part = item.Value.Data.PartsCombinedItem;
				if (part != null && part.TemplateID == templateID) {
					return item.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Remembers only hits; an effect with no template is rescanned on every call.
		/// </summary>
		private readonly Dictionary<GearItem.ItemEffect, uint> _cachedItemEffectToTplId = new Dictionary<GearItem.ItemEffect, uint>();

		/// <summary>
		/// Returns the first template whose effect matches, or 0 when none does.
		/// </summary>
		public uint GetTemplate(GearItem.ItemEffect itemEffect) {
			if (_cachedItemEffectToTplId.TryGetValue(itemEffect, out uint resultTemplateId)) {
				return resultTemplateId;
			}
			
			foreach (var item in DictObjects.Each()) {
				if (item.Value.Data.Effect.Equals(itemEffect)) {
					_cachedItemEffectToTplId[itemEffect] = item.Value.ID;
					return item.Value.ID;
				}
			}
			
			return 0;
		}

		/// <summary>
		/// Builds a reverse index from required template to the templates whose combined effects
		/// require it, then fills each required template's BonusItems from it. For example, if
		/// template 7 requires 3 and 4, then templates 3 and 4 get 7. BonusItems is cleared first
		/// so repeated calls do not add duplicates, and the HashSet keeps 7 once even if two
		/// effects both require 3.
		/// </summary>
		public void RecalculateStats() {
			var itemEffectTemplatesByReqTemplate = new Dictionary<uint, HashSet<uint>>();
			foreach (var template in Data.DictContainer.Values) {
				template.BonusItems.Clear();
				for (int j = 0; j < template.CombinedEffects.Count; j++) {
					var combinedEffect = template.CombinedEffects[j];
					for (int k = 0; k < combinedEffect.RequiredItemTemplates.Count; ++k) {
						uint requiredTemplateId = combinedEffect.RequiredItemTemplates[k];
						HashSet<uint> hashSetOfEffects;
						if (!itemEffectTemplatesByReqTemplate.TryGetValue(requiredTemplateId, out hashSetOfEffects)) {
							hashSetOfEffects = new HashSet<uint>();
							itemEffectTemplatesByReqTemplate[requiredTemplateId] = hashSetOfEffects;
						}
						hashSetOfEffects.Add(template.ID);
					}
				}
			}
			foreach (var kvp in itemEffectTemplatesByReqTemplate.Each()) {
				ItemTemplateData data;
				// Required IDs with no template loaded are skipped.
				if (Data.DictContainer.TryGetValue(kvp.Key, out data)) {
					data.BonusItems.AddRange(kvp.Value);
				}
			}
		}

		public List<uint> GetGuildBannerAvailableItems(GearItem.BannerPart part) {
			var list = new List<uint>();
			foreach (var template in DictObjects.Values) {
				if (template.Data.Slot == GearItem.EquipSlot.GuildBanner && template.Data.Banner.IsAvailable &&
				    template.Data.Banner.Part == part) {
					list.AddUnique(template.ID);
				}
			}
			return list;
		}

		protected override bool AreSame(ItemTemplateData a, ItemTemplateData b) {
			return a.ID == b.ID;
		}

		protected override ItemTemplate Create(ItemTemplateData data) {
			return DataObject<ItemTemplateData>.Create<ItemTemplate>(data);
		}

		protected override long DataKey(ItemTemplateData data) {
			return data.ID;
		}
	}

	public class SavedItemFilters {
		/// <summary>
		/// Static, so one general filter is shared by every instance; it is created on first use
		/// and never saved.
		/// </summary>
		private static ItemFilter _savedFilter;
		private Dictionary<int, Dictionary<int, ItemFilter>> _savedFilters;

		public ItemFilter GetFilter() {
			return _savedFilter ?? (_savedFilter = new ItemFilter());
		}

		/// <summary>
		/// Reloads the saved filters on every call and creates and saves an empty filter for any
		/// missing pair of IDs.
		/// </summary>
		public ItemFilter GetFilter(int challengeCraftId, int subchallengeId) {
			_savedFilters = GameplaySettings.ChallengeCraftFilters.Get();
			if (_savedFilters == null) {
				Log.Message(MessageType.Warning, "Loaded craft filters are null");
				_savedFilters = new Dictionary<int, Dictionary<int, ItemFilter>>();
			}
			Dictionary<int, ItemFilter> filtersInCases;
			if (!_savedFilters.TryGetValue(challengeCraftId, out filtersInCases)) {
				_savedFilters[challengeCraftId] = new Dictionary<int, ItemFilter>();
				_savedFilters[challengeCraftId][subchallengeId] = new ItemFilter();
				// SaveData prunes inactive crafts first, so a newly added entry for an inactive
				// craft can be removed again; the ContainsKey check then returns null.
				SaveData();
				return _savedFilters.ContainsKey(challengeCraftId) ? _savedFilters[challengeCraftId][subchallengeId] : null;
			}
			ItemFilter result;
			if (filtersInCases.TryGetValue(subchallengeId, out result)) {
				return result;
			}
			filtersInCases[subchallengeId] = new ItemFilter();
			SaveData();
			return filtersInCases[subchallengeId];
		}

		/// <summary>
		/// Keys are gathered first and removed afterwards, because removing from a Dictionary while
		/// enumerating it throws.
		/// </summary>
		private void RemoveOldFilters() {
			if (_savedFilters == null) {
				return;
			}
			var activeCases = GameMaster.World.ChallengeCrafts.GetIdsOfActiveChallengeCrafts();
			var removeIds = new List<int>();
			foreach (var item in _savedFilters.Each()) {
				if (!activeCases.Contains(item.Key)) {
					removeIds.Add(item.Key);
				}
			}
			for (int i = 0, count = removeIds.Count; i < count; i++) {
				_savedFilters.Remove(removeIds[i]);
			}
		}

		/// <summary>
		/// Prunes inactive crafts before writing; nothing is written until GetFilter has loaded the
		/// filters.
		/// </summary>
		public void SaveData() {
			RemoveOldFilters();
			if (_savedFilters == null) {
				return;
			}
			GameplaySettings.ChallengeCraftFilters.Set(_savedFilters);
		}
	}
}
