/*
 * Decides which items pass a user-editable filter made of numeric bounds (upgrade, boost and
 * enhance level, total potential) and accepted lists (wearable sets, qualities, slots, orb stat
 * types). FilterCategory chooses through CurrentAcitveRequirements which of these checks run at
 * all, and every check outside that set passes. SetupFilter overlays locks and forced lists taken
 * from a crafting slot requirement and its sub-challenge. The property getters clamp the user
 * bounds to those locks and return a non-empty forced list in place of the user's list, and the
 * Add/Remove methods refuse to edit a forced list. Edits that change something raise the
 * registered change listeners, and of the methods here only Clear also saves.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Bit helpers for ItemFilterType used as a flag set; the checks test
	/// CurrentAcitveRequirements' result with HasType.
	/// </summary>
	public static class IItemFilterTypeExtensions
	{
		/// <summary>
		/// True only when every bit of flag is set in type, e.g. ORB_FLAGS.HasType(AcceptableSets)
		/// is false because that bit is absent. A zero flag always yields true.
		/// </summary>
		public static bool HasType(this ItemFilterType type, ItemFilterType flag)
		{
			return (type & flag) == flag;
		}

		/// <summary>
		/// The enum is a value type, so the caller's variable is not changed; the caller must use
		/// the returned value.
		/// </summary>
		public static ItemFilterType Add(this ItemFilterType type, ItemFilterType flag)
		{
			type |= flag;

			return type;
		}

		/// <summary>
		/// Clears flag's bits with type &amp; ~flag; bits that were not set stay as they were.
		/// </summary>
		public static ItemFilterType Remove(this ItemFilterType type, ItemFilterType flag)
		{
			type = type & ~flag;

			return type;
		}
	}
	
	[Serializable]
	public class ItemFilter : IItemFilter
	{
		/// <summary>
		/// Per-category sets of active checks returned by CurrentAcitveRequirements. A check whose
		/// bit is missing always passes, e.g. orbs check enhance levels and orb type but never
		/// sets, slots or boost, and parts check only sets, qualities, slots and potential.
		/// </summary>
		private const ItemFilterType WEARABLE_FLAGS = ItemFilterType.MinimumUpgradeLevel | ItemFilterType.MaximumUpgradeLevel | ItemFilterType.MinimumBoostLevel | ItemFilterType.MaximumBoostLevel | ItemFilterType.AcceptableSets | ItemFilterType.AcceptableQualities | ItemFilterType.AcceptableSlots | ItemFilterType.MinimumPotential | ItemFilterType.MaximumPotential;
		private const ItemFilterType ORB_FLAGS		 = ItemFilterType.MinimumUpgradeLevel | ItemFilterType.MaximumUpgradeLevel | ItemFilterType.MinimumEnhanceLevel | ItemFilterType.MaximumEnhanceLevel | ItemFilterType.AcceptableQualities | ItemFilterType.AcceptableOrbType | ItemFilterType.MinimumPotential | ItemFilterType.MaximumPotential;
		private const ItemFilterType PART_FLAGS		 = ItemFilterType.AcceptableSets | ItemFilterType.AcceptableQualities | ItemFilterType.AcceptableSlots | ItemFilterType.MinimumPotential | ItemFilterType.MaximumPotential;
		private const ItemFilterType PETS_FLAGS		 = ItemFilterType.AcceptableQualities | ItemFilterType.AcceptableSlots;
		
		/// <summary>
		/// Tops of the value ranges: GetMaximumPossibleValue caps at these, and
		/// IsValueChangeLockedForType treats a minimum lock at or above them as fixed.
		/// </summary>
		private const int MAX_LEVEL_VALUE	 = 130;
		private const int MAX_POTENTIAL_VALUE = 100;
		private const int MAX_BOOST_VALUE	 = 20;
		private const int MAX_ENHANCE_VALUE	 = 10;
		
		/// <summary>
		/// Lists forced by SetupFilter. While one is non-empty, its Acceptable getter returns it
		/// instead of the user's list, and IsFilterLocked reports that list type as locked. These
		/// fields are not serialized, so EnsureListAreExisting recreates them when they are null.
		/// </summary>
		[NonSerialized]
		private List<uint> _forcedAcceptableWearableSets = new List<uint>();
		[NonSerialized]
		private List<GearItem.ItemQuality> _forcedAcceptableQualities = new List<GearItem.ItemQuality>();
		[NonSerialized]
		private List<GearItem.EquipSlot>  _forcedAcceptableSlots = new List<GearItem.EquipSlot>();
		[NonSerialized]
		private List<GearItem.StatType> _forcedAcceptableOrbTypes = new List<GearItem.StatType>();
		
		/// <summary>
		/// Multicast delegate built by AddOnItemFilterChangedListener and invoked by
		/// OnFilterChanged.
		/// </summary>
		[NonSerialized]
		private Action _onFilterChanged = null;

		/// <summary>
		/// Floors set by SetupFilter, where 0 means no floor; each minimum getter returns the
		/// larger of the user value and its lock.
		/// </summary>
		[NonSerialized]
		private int _minimumUpgradeLevelLock = 0;
		[NonSerialized]
		private int _minimumPotentialLock = 0;
		[NonSerialized]
		private int _minimumBoostLock = 0;
		[NonSerialized]
		private int _minimumEnhanceLock = 0;
		
		/// <summary>
		/// Ceilings set by SetupFilter, where 0 means no ceiling; otherwise each maximum getter
		/// caps the user value at its lock.
		/// </summary>
		[NonSerialized]
		private int _maximumUpgradeLevelLock = 0;
		[NonSerialized]
		private int _maximumPotentialLock = 0;
		[NonSerialized]
		private int _maximumBoostLock = 0;
		[NonSerialized]
		private int _maximumEnhanceLock = 0;
		
		/// <summary>
		/// Picks the active check set in CurrentAcitveRequirements; SetupFilter overwrites it from
		/// the requirement's GearOnly, OrbOnly and PartOnly flags.
		/// </summary>
		public ItemFilterCategory FilterCategory { get; set; }

		/// <summary>
		/// The setter stores the raw user value and the getter lifts it to the lock: stored 5 with
		/// lock 10 reads 10, while stored 12 reads 12. The other three minimums behave the same
		/// way.
		/// </summary>
		public int MinimumUpgradeLevel
		{
			get
			{
				if (_minimumUpgradeLevel < _minimumUpgradeLevelLock)
				{
					return _minimumUpgradeLevelLock;
				}

				return _minimumUpgradeLevel;
			}
			set { _minimumUpgradeLevel = value; }
		}
		public int MinimumBoostLevel
		{
			get
			{
				if (_minimumBoostLevel < _minimumBoostLock)
				{
					return _minimumBoostLock;
				}

				return _minimumBoostLevel;
			}
			set { _minimumBoostLevel = value; }
		}
		public int MinimumEnhanceLevel
		{
			get
			{
				if (_minimumEnhanceLevel < _minimumEnhanceLock)
				{
					return _minimumEnhanceLock;
				}

				return _minimumEnhanceLevel;
			}
			set { _minimumEnhanceLevel = value; }
		}
		public int MinimumPotential
		{
			get
			{
				if (_minimumPotential < _minimumPotentialLock)
				{
					return _minimumPotentialLock;
				}

				return _minimumPotential;
			}
			set { _minimumPotential = value; }
		}
		
		
		/// <summary>
		/// The cap applies only when the lock is non-zero and the stored value exceeds it: stored
		/// 80 with lock 60 reads 60, and stored 40 reads 40.
		/// </summary>
		public int MaximumUpgradeLevel
		{
			get
			{
				if (_maximumUpgradeLevelLock != 0 && _maximumUpgradeLevel > _maximumUpgradeLevelLock)
				{
					return _maximumUpgradeLevelLock;
				}

				return _maximumUpgradeLevel;
			}
			set { _maximumUpgradeLevel = value; }
		}
		public int MaximumBoostLevel
		{
			get
			{
				if (_maximumBoostLock != 0 && _maximumBoostLevel > _maximumBoostLock)
				{
					return _maximumBoostLock;
				}

				return _maximumBoostLevel;
			}
			set { _maximumBoostLevel = value; }
		}
		public int MaximumEnhanceLevel
		{
			get
			{
				if (_maximumEnhanceLock != 0 && _maximumEnhanceLevel > _maximumEnhanceLock)
				{
					return _maximumEnhanceLock;
				}

				return _maximumEnhanceLevel;
			}
			set { _maximumEnhanceLevel = value; }
		}
		public int MaximumPotential
		{
			get
			{
				if (_maximumPotentialLock != 0 && _maximumPotential > _maximumPotentialLock)
				{
					return _maximumPotentialLock;
				}

				return _maximumPotential;
			}
			set { _maximumPotential = value; }
		}
		
		/// <summary>
		/// A non-empty forced list wins over the user's list. The user's list can be null before
		/// the first Add or after Clear. The private setter replaces only the user's list.
		/// </summary>
		public List<uint> AcceptableWearableSets
		{
			get
			{
				EnsureListAreExisting();

				if (_forcedAcceptableWearableSets.Count > 0)
				{
					return _forcedAcceptableWearableSets;
				}
				
				return _acceptableWearableSets;
			}
			private set { _acceptableWearableSets = value; }
		}
		public List<GearItem.ItemQuality> AcceptableQualities
		{
			get
			{
				EnsureListAreExisting();

				if (_forcedAcceptableQualities.Count > 0)
				{
					return _forcedAcceptableQualities;
				}
				
				return _acceptableQualities;
			}
			private set { _acceptableQualities = value; }
		}
		public List<GearItem.EquipSlot> AcceptableSlots
		{
			get
			{
				EnsureListAreExisting();

				if (_forcedAcceptableSlots.Count > 0)
				{
					return _forcedAcceptableSlots;
				}
				
				return _acceptableSlots;
			}
			private set { _acceptableSlots = value; }
		}
		public List<GearItem.StatType> AcceptableOrbTypes
		{
			get
			{
				EnsureListAreExisting();
				
				if (_forcedAcceptableOrbTypes.Count > 0)
				{
					return _forcedAcceptableOrbTypes;
				}
				
				return _acceptableOrbTypes;
			}
			private set { _acceptableOrbTypes = value; }
		}
		
		/// <summary>
		/// Unlike the [NonSerialized] locks and forced lists above, these user-set values take part
		/// in serialization.
		/// </summary>
		private int _minimumUpgradeLevel;
		private int _minimumBoostLevel;
		private int _minimumEnhanceLevel;
		private int _minimumPotential;

		private int _maximumUpgradeLevel;
		private int _maximumBoostLevel;
		private int _maximumEnhanceLevel;
		private int _maximumPotential;
		
		
		private List<uint> _acceptableWearableSets;
		private List<GearItem.ItemQuality> _acceptableQualities;
		private List<GearItem.EquipSlot> _acceptableSlots;
		private List<GearItem.StatType> _acceptableOrbTypes;

		/// <summary>
		/// Sets every user bound to 0 and drops the user lists; a 0 bound or a null list passes
		/// every item. Locks and forced lists remain, so the getters can still return them.
		/// Listeners are notified before the save.
		/// </summary>
		public void Clear()
		{
			MinimumUpgradeLevel = 0;
			MinimumPotential = 0;
			MinimumBoostLevel = 0;
			MinimumEnhanceLevel = 0;
			
			MaximumPotential = 0;
			MaximumEnhanceLevel = 0;
			MaximumUpgradeLevel = 0;
			MaximumBoostLevel = 0;

			AcceptableOrbTypes = null;
			AcceptableQualities = null;
			AcceptableSlots = null;
			AcceptableWearableSets = null;
			
			OnFilterChanged();
			
			SaveData();
		}

		/// <summary>
		/// FilterCategory None and any unlisted category both give None, so every check passes.
		/// </summary>
		public ItemFilterType CurrentAcitveRequirements()
		{
			switch (FilterCategory)
			{
				case ItemFilterCategory.None:
					return ItemFilterType.None;

				case ItemFilterCategory.Orbs:
					return ORB_FLAGS;

				case ItemFilterCategory.Parts:
					return PART_FLAGS;

				case ItemFilterCategory.Wearable:
					return WEARABLE_FLAGS;
				
				default:
					return ItemFilterType.None;
			}
		}
		
		/// <summary>
		/// Null items are rejected. The checks are ANDed with short-circuiting, so evaluation stops
		/// at the first failing check.
		/// </summary>
		public bool IsMeetingRequirements(IItemModel item)
		{
			if (item == null) return false;
			
			return IsMeetingReqsForTypeMaximumBoostLevel(item) &&
				   IsMeetingReqsForTypeMinimumBoostLevel(item) &&
				   IsMeetingReqsForTypeMaximumUpgradeLevel(item) &&
				   IsMeetingReqsForTypeMinimumUpgradeLevel(item) &&
				   IsMeetingReqsForTypeMaximumEnhanceLevel(item) &&
				   IsMeetingReqsForTypeMinimumEnhanceLevel(item) &&
				   IsMeetingReqsForTypeMinimumPotential(item) &&
				   IsMeetingReqsForTypeMaximumPotential(item) &&
				   IsMeetingReqsForSelectedWearableSets(item) &&
				   IsMeetingReqsForSelectedOrbTypes(item) &&
				   IsMeetingReqsForSelectedSlots(item) &&
				   IsMeetingReqsForSelectedQualities(item);
		}

		/// <summary>
		/// Returns a new list holding the passing items in input order. The input list is not
		/// changed and must not be null.
		/// </summary>
		public List<IItemModel> Filter(List<IItemModel> itemsToFilter)
		{
			List<IItemModel> filteredItems = new List<IItemModel>();

			for (int i = 0, count = itemsToFilter.Count; i < count; i++)
			{
				IItemModel item = itemsToFilter[i];

				if (IsMeetingRequirements(item))
				{
					filteredItems.Add(item);
				}
			}

			return filteredItems;
		}
		
		public List<GearItem> Filter(List<GearItem> itemsToFilter)
		{
			List<GearItem> filteredItems = new List<GearItem>();

			for (int i = 0, count = itemsToFilter.Count; i < count; i++)
			{
				GearItem item = itemsToFilter[i];

				if (IsMeetingRequirements(item))
				{
					filteredItems.Add(item);
				}
			}

			return filteredItems;
		}
		
		/// <summary>
		/// Resolves each ID through GameMaster.World.Items and drops IDs that resolve to null. It
		/// filters the found items and returns the IDs of those that pass. A null set returns null,
		/// and an empty set returns an empty set.
		/// </summary>
		public HashSet<long> Filter(HashSet<long> itemIDs)
		{
			if (itemIDs == null)
			{
				return null;
			}

			HashSet<long>	   filteredItemIDs = new HashSet<long>();
			List<IItemModel> idsToCheck	   = new List<IItemModel>();

			foreach (long itemID in itemIDs.Each())
			{
				var item = GameMaster.World.Items.GetItem(itemID);

				if (item != null)
				{
					idsToCheck.Add(item);
				}
			}

			idsToCheck = Filter(idsToCheck);

			for (int i = 0, count = idsToCheck.Count; i < count; i++)
			{
				filteredItemIDs.Add(idsToCheck[i].ID);
			}

			return filteredItemIDs;
		}

		/// <summary>
		/// Reads through the property getters, so locks are applied; list types and unknown types
		/// give 0.
		/// </summary>
		public int GetValueForType(ItemFilterType type)
		{
			switch (type)
			{
				case ItemFilterType.MinimumUpgradeLevel : 
					return MinimumUpgradeLevel;
				case ItemFilterType.MaximumUpgradeLevel : 
					return MaximumUpgradeLevel;
				case ItemFilterType.MinimumEnhanceLevel : 
					return MinimumEnhanceLevel;
				case ItemFilterType.MaximumEnhanceLevel : 
					return MaximumEnhanceLevel;
				case ItemFilterType.MinimumBoostLevel : 
					return MinimumBoostLevel;
				case ItemFilterType.MaximumBoostLevel : 
					return MaximumBoostLevel;
				case ItemFilterType.MinimumPotential : 
					return MinimumPotential;
				case ItemFilterType.MaximumPotential : 
					return MaximumPotential;
			}

			return 0;
		}

		/// <summary>
		/// A minimum is fixed once its lock reaches the top of its range, e.g. _minimumEnhanceLock
		/// 10 &gt;= MAX_ENHANCE_VALUE 10 leaves no other choice. Maximum types and list types
		/// report false.
		/// </summary>
		public bool IsValueChangeLockedForType(ItemFilterType type)
		{
			switch (type)
			{
				case ItemFilterType.MinimumUpgradeLevel : 
					return _minimumUpgradeLevelLock >= MAX_LEVEL_VALUE;
				case ItemFilterType.MinimumEnhanceLevel : 
					return _minimumEnhanceLock >= MAX_ENHANCE_VALUE;
				case ItemFilterType.MinimumBoostLevel : 
					return _minimumBoostLock >= MAX_BOOST_VALUE;
				case ItemFilterType.MinimumPotential : 
					return _minimumPotentialLock >= MAX_POTENTIAL_VALUE;
			}
			
			return false;
		}
		
		/// <summary>
		/// Ignored while forced sets exist. Creates the user list on first use and skips duplicates
		/// without notifying.
		/// </summary>
		public void AddRequiredWearableSet(uint wearableSetID)
		{
			if (IsFilterLocked(ItemFilterType.AcceptableSets))
			{
				return;
			}
			
			// No forced set exists at this point, so the getter yields the user list, which may
			// still be null.
			if (AcceptableWearableSets == null)
			{
				AcceptableWearableSets = new List<uint>();
			}

			if (AcceptableWearableSets.Contains(wearableSetID))
			{
				return;
			}
			
			AcceptableWearableSets.Add(wearableSetID);
			
			OnFilterChanged();
		}
		/// <summary>
		/// Does nothing when the list is null or forced. Otherwise it removes the ID and notifies
		/// even if the ID was not present.
		/// </summary>
		public void RemoveRequiredWearableSet(uint wearableSetID)
		{
			if (AcceptableWearableSets == null || IsFilterLocked(ItemFilterType.AcceptableSets))
			{
				return;
			}
			AcceptableWearableSets.Remove(wearableSetID);
			
			OnFilterChanged();
		}
		
		/// <summary>
		/// Same pattern for qualities: blocked by a forced quality, with the list created lazily
		/// and duplicates ignored.
		/// </summary>
		public void AddRequiredQuality(GearItem.ItemQuality quality)
		{
			if (IsFilterLocked(ItemFilterType.AcceptableQualities))
			{
				return;
			}
			
			if (AcceptableQualities == null)
			{
				AcceptableQualities = new List<GearItem.ItemQuality>();
			}

			if (AcceptableQualities.Contains(quality))
			{
				return;
			}
			
			AcceptableQualities.Add(quality);
			
			OnFilterChanged();
		}
		/// <summary>
		/// Notifies even when the quality was not in the list.
		/// </summary>
		public void RemoveRequiredQuality(GearItem.ItemQuality quality)
		{
			if (AcceptableQualities == null || IsFilterLocked(ItemFilterType.AcceptableQualities))
			{
				return;
			}
			AcceptableQualities.Remove(quality);
			
			OnFilterChanged();
		}

		/// <summary>
		/// Same pattern for slots, blocked while SetupFilter has forced a slot.
		/// </summary>
		public void AddRequiredEquipSlot(GearItem.EquipSlot slot)
		{
			if (IsFilterLocked(ItemFilterType.AcceptableSlots))
			{
				return;
			}
			
			if (AcceptableSlots == null)
			{
				AcceptableSlots = new List<GearItem.EquipSlot>();
			}
			
			if (AcceptableSlots.Contains(slot))
			{
				return;
			}
			
			AcceptableSlots.Add(slot);
			
			OnFilterChanged();
		}
		public void RemoveRequiredEquipSlot(GearItem.EquipSlot slot)
		{
			if (AcceptableSlots == null || IsFilterLocked(ItemFilterType.AcceptableSlots))
			{
				return;
			}
			
			AcceptableSlots.Remove(slot);
			
			OnFilterChanged();
		}
		
		/// <summary>
		/// Same pattern for orb stat types, blocked while an orb stat is forced.
		/// </summary>
		public void AddRequiredStatType(GearItem.StatType stat)
		{
			if (IsFilterLocked(ItemFilterType.AcceptableOrbType))
			{
				return;
			}
			
			if (AcceptableOrbTypes == null)
			{
				AcceptableOrbTypes = new List<GearItem.StatType>();
			}
			
			if (AcceptableOrbTypes.Contains(stat))
			{
				return;
			}
			
			AcceptableOrbTypes.Add(stat);
			
			OnFilterChanged();
		}
		
		public void RemoveRequiredStatType(GearItem.StatType stat)
		{
			if (AcceptableOrbTypes == null || IsFilterLocked(ItemFilterType.AcceptableOrbType))
			{
				return;
			}
			AcceptableOrbTypes.Remove(stat);
			
			OnFilterChanged();
		}

		/// <summary>
		/// Writes through the property setters, so a value below a lock is stored but read back as
		/// the lock. List types and unknown types return without notifying. Known types notify but
		/// do not save.
		/// </summary>
		public void SetValue(ItemFilterType filterType, int value)
		{
			switch (filterType)
			{
				case ItemFilterType.MinimumUpgradeLevel:
					MinimumUpgradeLevel = value;
					break;

				case ItemFilterType.MaximumUpgradeLevel:
					MaximumUpgradeLevel = value;
					break;

				case ItemFilterType.MinimumEnhanceLevel:
					MinimumEnhanceLevel = value;
					break;

				case ItemFilterType.MaximumEnhanceLevel:
					MaximumEnhanceLevel = value;
					break;

				case ItemFilterType.MinimumBoostLevel:
					MinimumBoostLevel = value;
					break;

				case ItemFilterType.MaximumBoostLevel:
					MaximumBoostLevel = value;
					break;

				case ItemFilterType.MinimumPotential:
					MinimumPotential = value;
					break;

				case ItemFilterType.MaximumPotential:
					MaximumPotential = value;
					break;

				default:
					return;
			}
			
			OnFilterChanged();
		}
		
		/// <summary>
		/// A zero effective minimum means no requirement; otherwise item.BoostLevel must reach it.
		/// For example, minimum 3 passes boost 3 and rejects boost 2.
		/// </summary>
		private bool IsMeetingReqsForTypeMinimumBoostLevel(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MinimumBoostLevel))
			{
				return true;
			}
			
			if (MinimumBoostLevel == 0 || item.BoostLevel >= MinimumBoostLevel)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares item.Level with the lock-adjusted minimum, and 0 disables the check.
		/// </summary>
		private bool IsMeetingReqsForTypeMinimumUpgradeLevel(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MinimumUpgradeLevel))
			{
				return true;
			}
			
			if (MinimumUpgradeLevel == 0 || item.Level >= MinimumUpgradeLevel)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares item.EnhanceLevel with the lock-adjusted minimum, and 0 disables the check.
		/// </summary>
		private bool IsMeetingReqsForTypeMinimumEnhanceLevel(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MinimumEnhanceLevel))
			{
				return true;
			}
			
			if (MinimumEnhanceLevel == 0 || item.EnhanceLevel >= MinimumEnhanceLevel)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares item.TotalPotential with the lock-adjusted minimum, and 0 disables the check.
		/// </summary>
		private bool IsMeetingReqsForTypeMinimumPotential(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MinimumPotential))
			{
				return true;
			}
			
			if (MinimumPotential == 0 || item.TotalPotential >= MinimumPotential)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Zero means no ceiling. For example, maximum 5 passes boost 5 and rejects boost 6.
		/// </summary>
		private bool IsMeetingReqsForTypeMaximumBoostLevel(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MaximumBoostLevel))
			{
				return true;
			}
			
			if (MaximumBoostLevel == 0 || item.BoostLevel <= MaximumBoostLevel)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Compares item.Level with the lock-capped maximum, and 0 disables the check.
		/// </summary>
		private bool IsMeetingReqsForTypeMaximumUpgradeLevel(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MaximumUpgradeLevel))
			{
				return true;
			}
			
			if (MaximumUpgradeLevel == 0 || item.Level <= MaximumUpgradeLevel)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Compares item.EnhanceLevel with the lock-capped maximum, and 0 disables the check.
		/// </summary>
		private bool IsMeetingReqsForTypeMaximumEnhanceLevel(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MaximumEnhanceLevel))
			{
				return true;
			}
			
			if (MaximumEnhanceLevel == 0 || item.EnhanceLevel <= MaximumEnhanceLevel)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Compares item.TotalPotential with the lock-capped maximum, and 0 disables the check.
		/// </summary>
		private bool IsMeetingReqsForTypeMaximumPotential(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.MaximumPotential))
			{
				return true;
			}
			
			if (MaximumPotential == 0 || item.TotalPotential <= MaximumPotential)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// A null or empty accepted list passes everything. Parts take the set of their
		/// ShardCombineItem, or 0 when that is null or the part is not a GearItem. Other items use
		/// their own WearableSetID. The resulting ID must be in the list.
		/// </summary>
		private bool IsMeetingReqsForSelectedWearableSets(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.AcceptableSets))
			{
				return true;
			}
			
			if (AcceptableWearableSets == null || AcceptableWearableSets.Count <= 0)
			{
				return true;
			}

			uint itemSetID = item.IsPart ? 0 : item.WearableSetID;

			if (item.IsPart && item is GearItem)
			{
				var gearItem = (GearItem) item;

				if (gearItem.IsPart)
				{
					itemSetID = gearItem.ShardCombineItem != null ? gearItem.ShardCombineItem.WearableSetID : 0;
				}
			}
			
			if (AcceptableWearableSets.Contains(itemSetID))
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// When orb types are chosen, non-orbs fail and orbs pass only if GetOrbType() is listed.
		/// </summary>
		private bool IsMeetingReqsForSelectedOrbTypes(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.AcceptableOrbType))
			{
				return true;
			}
			
			if (AcceptableOrbTypes == null || AcceptableOrbTypes.Count <= 0)
			{
				return true;
			}

			if (!item.IsOrb)
			{
				return false;
			}
			
			if (AcceptableOrbTypes.Contains(item.GetOrbType()))
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// When slots are chosen, items that are neither wearable nor parts fail. Parts use their
		/// ShardCombineItem's slot, or Unknown when it is missing or the part is not a GearItem.
		/// The resulting slot must be in the list.
		/// </summary>
		private bool IsMeetingReqsForSelectedSlots(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.AcceptableSlots))
			{
				return true;
			}
			
			if (AcceptableSlots == null || AcceptableSlots.Count <= 0)
			{
				return true;
			}

			if (!item.IsWearable() && !item.IsPart)
			{
				return false;
			}
			
			var itemSlot = item.IsPart ? GearItem.EquipSlot.Unknown : item.Slot;

			if (itemSlot == GearItem.EquipSlot.Unknown && item.IsPart && item is GearItem)
			{
				var gearItem = (GearItem)item;

				if (gearItem.IsPart)
				{
					itemSlot = gearItem.ShardCombineItem != null
						? gearItem.ShardCombineItem.Slot
						: GearItem.EquipSlot.Unknown;
				}
			}
			
			if (AcceptableSlots.Contains(itemSlot))
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// The item's quality must be listed whenever the accepted list is non-empty.
		/// </summary>
		private bool IsMeetingReqsForSelectedQualities(IItemModel item)
		{
			if (!CurrentAcitveRequirements().HasType(ItemFilterType.AcceptableQualities))
			{
				return true;
			}
			
			if (AcceptableQualities == null || AcceptableQualities.Count <= 0)
			{
				return true;
			}
			
			if (AcceptableQualities.Contains(item.Quality))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Lowest value to offer for a type: the minimum lock for minimum types, otherwise 0.
		/// </summary>
		public int GetMinimumPossibleValue(ItemFilterType type)
		{
			switch (type)
			{
				case ItemFilterType.MinimumPotential : 
					return _minimumPotentialLock;

				case ItemFilterType.MinimumUpgradeLevel : 
					return _minimumUpgradeLevelLock;
				
				case ItemFilterType.MinimumBoostLevel : 
					return _minimumBoostLock;
				
				case ItemFilterType.MinimumEnhanceLevel : 
					return _minimumEnhanceLock;
			}

			return 0;
		}

		/// <summary>
		/// Both bounds of a pair share one top, which is the maximum lock capped by the range
		/// constant, or the constant alone when there is no lock. For example,
		/// _maximumUpgradeLevelLock 60 gives Math.Min(130, 60) = 60, and lock 0 gives 130. Unlisted
		/// types give 0.
		/// </summary>
		public int GetMaximumPossibleValue(ItemFilterType type)
		{
			switch (type)
			{
				case ItemFilterType.MinimumUpgradeLevel : 
				case ItemFilterType.MaximumUpgradeLevel : 
					return _maximumUpgradeLevelLock != 0 ? Math.Min(MAX_LEVEL_VALUE, _maximumUpgradeLevelLock) : MAX_LEVEL_VALUE;
				
				case ItemFilterType.MinimumEnhanceLevel : 
				case ItemFilterType.MaximumEnhanceLevel : 
					return _maximumEnhanceLock != 0 ? Math.Min(MAX_ENHANCE_VALUE, _maximumEnhanceLock) : MAX_ENHANCE_VALUE;
				
				case ItemFilterType.MinimumBoostLevel : 
				case ItemFilterType.MaximumBoostLevel : 
					return _maximumBoostLock != 0 ? Math.Min(MAX_BOOST_VALUE, _maximumBoostLock) : MAX_BOOST_VALUE;

				case ItemFilterType.MinimumPotential :
				case ItemFilterType.MaximumPotential :
					return _maximumPotentialLock != 0 ? Math.Min(MAX_POTENTIAL_VALUE, _maximumPotentialLock) : MAX_POTENTIAL_VALUE;
			}

			return 0;
		}

		/// <summary>
		/// Rebuilds the locks and forced lists from a crafting slot requirement and leaves user
		/// values untouched. Everything is reset first, so nothing from an earlier call remains.
		/// </summary>
		public void SetupFilter(SubChallengeCraft subChallenge, CraftSlotRequirements requirement)
		{
			EnsureListAreExisting();
			
			_forcedAcceptableOrbTypes.Clear();
			_forcedAcceptableQualities.Clear();
			_forcedAcceptableSlots.Clear();
			_forcedAcceptableWearableSets.Clear();

			_maximumBoostLock			 = 0;
			_minimumBoostLock			 = 0;
			_maximumUpgradeLevelLock	 = 0;
			_minimumUpgradeLevelLock	 = 0;
			_maximumEnhanceLock			 = 0;
			_minimumEnhanceLock			 = 0;
			_maximumPotentialLock		 = 0;
			_minimumPotentialLock		 = 0;
			
			// With a null requirement, the cleared locks stay, FilterCategory keeps its old value
			// and no listener is notified.
			if (requirement == null)
			{
				Log.Message(MessageType.Warning, "Given slot requirement is null");

				return;
			}

			// The slot's own upgrade level takes precedence; the sub-challenge minimum is used
			// only when the slot asks for none.
			if (requirement.UpgradeLevel > 0)
			{
				_minimumUpgradeLevelLock = requirement.UpgradeLevel;
			}
			else if (subChallenge != null &&
					 subChallenge.SubChallengeCraftRequirements.IsRequirementActive(ChallengeCraftRequirementType.MinimumUpgradeLevel))
			{
				_minimumUpgradeLevelLock =
					subChallenge.SubChallengeCraftRequirements
								.GetValueForActiveRequirement(ChallengeCraftRequirementType.MinimumUpgradeLevel);
			}
			
			// The maximum bounds and the potential minimum come only from the sub-challenge, which
			// may be null.
			if (subChallenge != null && subChallenge.SubChallengeCraftRequirements.IsRequirementActive(ChallengeCraftRequirementType.MaximumUpgradeLevel))
			{
				_maximumUpgradeLevelLock = subChallenge.SubChallengeCraftRequirements.GetValueForActiveRequirement(ChallengeCraftRequirementType.MaximumUpgradeLevel);
			}
			
			if (subChallenge != null && subChallenge.SubChallengeCraftRequirements.IsRequirementActive(ChallengeCraftRequirementType.MinimumPotential))
			{
				_minimumPotentialLock = subChallenge.SubChallengeCraftRequirements.GetValueForActiveRequirement(ChallengeCraftRequirementType.MinimumPotential);
			}
			
			if (subChallenge != null && subChallenge.SubChallengeCraftRequirements.IsRequirementActive(ChallengeCraftRequirementType.MaximumPotential))
			{
				_maximumPotentialLock = subChallenge.SubChallengeCraftRequirements.GetValueForActiveRequirement(ChallengeCraftRequirementType.MaximumPotential);
			}
			
			// Boost and enhance floors come only from the slot, and no ceiling locks are set for
			// them here.
			if (requirement.BoostLevel > 0)
			{
				_minimumBoostLock = requirement.BoostLevel;
			}
			
			if (requirement.EnhanceLevel > 0)
			{
				_minimumEnhanceLock = requirement.EnhanceLevel;
			}

			// The first true flag wins, in the order gear, orb, part. If none is set, the category
			// becomes None and every check passes.
			if (requirement.GearOnly)
			{
				FilterCategory = ItemFilterCategory.Wearable;
			}
			else if (requirement.OrbOnly)
			{
				FilterCategory = ItemFilterCategory.Orbs;
			}
			else if (requirement.PartOnly)
			{
				FilterCategory = ItemFilterCategory.Parts;
			}
			else
			{
				FilterCategory = ItemFilterCategory.None;
			}
			
			// Unknown means nothing is forced. A forced entry locks that list type against user
			// edits.
			if (requirement.RequairedSlot != GearItem.EquipSlot.Unknown)
			{
				_forcedAcceptableSlots.Add(requirement.RequairedSlot);
			}
			
			if (requirement.QualityToChoose != GearItem.ItemQuality.Unknown)
			{
				_forcedAcceptableQualities.Add(requirement.QualityToChoose);
			}

			// The orb stat is forced only for orb-only slots. Wearable sets are never forced here,
			// so that list stays cleared.
			if (requirement.OrbOnly && requirement.RequiredOrbStat != GearItem.StatType.Unknown)
			{
				_forcedAcceptableOrbTypes.Add(requirement.RequiredOrbStat);
			}
			
			OnFilterChanged();
		}

		/// <summary>
		/// Recreates any forced list that is null. The Acceptable getters and SetupFilter call it
		/// before using those lists.
		/// </summary>
		private void EnsureListAreExisting()
		{
			if (_forcedAcceptableOrbTypes == null)
			{
				_forcedAcceptableOrbTypes = new List<GearItem.StatType>();
			}
			
			if (_forcedAcceptableQualities == null)
			{
				_forcedAcceptableQualities = new List<GearItem.ItemQuality>();
			}

			if (_forcedAcceptableWearableSets == null)
			{
				_forcedAcceptableWearableSets = new List<uint>();
			}

			if (_forcedAcceptableSlots == null)
			{
				_forcedAcceptableSlots = new List<GearItem.EquipSlot>();
			}
		}

		/// <summary>
		/// Returns a localized label from a Lexicon text tag. Min/max pairs share a label, slots
		/// and orb type share one, and unknown types give "...".
		/// </summary>
		public static string GetName(ItemFilterType type)
		{
			switch (type)
			{
				case ItemFilterType.MinimumUpgradeLevel:
				case ItemFilterType.MaximumUpgradeLevel:
					return Lexicon.GetByTextTag("B_UPGRADE");
				
				case ItemFilterType.MinimumEnhanceLevel:
				case ItemFilterType.MaximumEnhanceLevel:
					return Lexicon.GetByTextTag("B_ENHANCE");

				case ItemFilterType.MinimumBoostLevel:
				case ItemFilterType.MaximumBoostLevel:
					return Lexicon.GetByTextTag("B_BOOST");

				case ItemFilterType.AcceptableSets:
					return Lexicon.GetByTextTag("I_SETS");

				case ItemFilterType.AcceptableQualities:
					return Lexicon.GetByTextTag("I_QUALITY");

				case ItemFilterType.AcceptableSlots:
				case ItemFilterType.AcceptableOrbType:
					return Lexicon.GetByTextTag("B_TYPE");

				case ItemFilterType.MinimumPotential:
				case ItemFilterType.MaximumPotential:
					return Lexicon.GetByTextTag("I_POTENTIAL");
			}

			return "...";
		}
		
		/// <summary>
		/// Delegates to GameMaster.World.ItemFilters.SaveData; within this class only Clear calls
		/// it.
		/// </summary>
		public void SaveData()
		{
			GameMaster.World.ItemFilters.SaveData();
		}

		/// <summary>
		/// Listeners accumulate, so adding the same delegate twice makes it run twice.
		/// </summary>
		public void AddOnItemFilterChangedListener(Action onFilterChanged)
		{
			_onFilterChanged += onFilterChanged;
		}

		/// <summary>
		/// Drops every listener at once; this class offers no way to remove a single one.
		/// </summary>
		public void RemoveAllOnItemFilterChangedListeners()
		{
			_onFilterChanged = null;
		}

		/// <summary>
		/// Runs all listeners in subscription order and does nothing when none are registered.
		/// </summary>
		private void OnFilterChanged()
		{
			if (_onFilterChanged != null)
			{
				_onFilterChanged();
			}
		}

		/// <summary>
		/// A list type is locked while its forced list is non-empty. Numeric types always report
		/// false here; IsValueChangeLockedForType covers those.
		/// </summary>
		public bool IsFilterLocked(ItemFilterType type)
		{
			switch (type)
			{
				case ItemFilterType.AcceptableSets:
					return _forcedAcceptableWearableSets != null && _forcedAcceptableWearableSets.Count > 0;
				
				case ItemFilterType.AcceptableQualities:
					return _forcedAcceptableQualities != null && _forcedAcceptableQualities.Count > 0;
				
				case ItemFilterType.AcceptableSlots:
					return _forcedAcceptableSlots != null && _forcedAcceptableSlots.Count > 0;
				
				case ItemFilterType.AcceptableOrbType:
					return _forcedAcceptableOrbTypes != null && _forcedAcceptableOrbTypes.Count > 0;
			}

			return false;
		}
	}
}
