/*
 * Checks one crafting requirement of a sub-challenge against the items a player has inserted, and
 * builds the text that shows its progress. The requirement's kind and its minimum or maximum limit
 * come from the wrapped data object. IsActive decides whether the requirement applies at all, and
 * an inactive requirement passes every check. AreMeetingConditions runs every per-kind processor
 * in turn, but each processor returns true unless the requirement has its own kind, so only the
 * matching one can fail. The processors and GetString share one set of private aggregators that
 * count, average or take the extreme of item levels, potentials, sets, qualities, orbs and slots.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using System.Linq;

namespace Questland
{
	/// <summary>
	/// Wraps one SubChallengeCraftRequirementData record. Every property reads straight from Data,
	/// and the class adds no fields beyond its constants.
	/// </summary>
	public class SubChallengeCraftRequirement : DataObject<SubChallengeCraftRequirementData>
	{
        /// <summary>
        /// Starting value for the minimum-potential search. If the result is still within 0.1 of
        /// it, no item qualified and the search reports 0.
        /// </summary>
        private const float MAX_POTENTIAL = 9999f;
		/// <summary>
		/// Starting value for the minimum-upgrade-level search. If it is still there after the
		/// loop, the search reports 0 instead.
		/// </summary>
		private const int MAX_UPGRADE_LEVEL = 9999;
		/// <summary>
		/// Used only by the set-count kinds: upper-cased set name, limit, then progress suffix,
		/// e.g. "NAME: 2 (1/2)".
		/// </summary>
		private const string THREE_ELEMENTS_FORMAT = "{0}: {1} {2}";
		/// <summary>
		/// Description followed by the progress suffix. When the suffix is empty, the result keeps
		/// a trailing space.
		/// </summary>
		private const string TWO_ELEMENTS_FORMAT = "{0} {1}";

        #region Properties

		/// <summary>
		/// Gets the item quality required to meet the crafting requirement.
		/// </summary>
		/// <value>The required item quality.</value>
		public GearItem.ItemQuality RequiredItemQuality { get { return Data.RequiredQuality; } }
        /// <summary>
        /// For the stat, slot and quality targets, the Unknown value means no target, and IsActive
        /// then reports the matching kinds as inactive.
        /// </summary>
        public GearItem.StatType RequiredOrbStatType { get { return Data.RequiredOrbStatType; } }
        public GearItem.EquipSlot RequiredEquipSlot { get { return Data.RequiredEquipSlot; } }
        /// <summary>
        /// A SetID of 0 makes the set-count kinds inactive. GetDifferentSets also ignores items
        /// whose set ID is 0.
        /// </summary>
        public uint SetID { get { return Data.SetId; } }
        public int MaximumLimit { get { return Data.MaximumLimit; } }
        public int MinimumLimit { get { return Data.MinimumLimit; } }
        public ChallengeCraftRequirementType RequirementType { get { return Data.RequirementType; } }

        #endregion

        /// <summary>
        /// Returns the limit the requirement is measured against: MinimumLimit for each minimum
        /// kind and for SlotsNumber, MaximumLimit for each maximum kind. An inactive requirement
        /// and an unlisted kind both return 0, so a caller cannot tell them apart by this value.
        /// </summary>
        public int GetCorrespondingValue()
		{
			if (!IsActive)
				return 0;
			
			switch (RequirementType)
			{
				case ChallengeCraftRequirementType.MinimumDifferentSets:
                case ChallengeCraftRequirementType.MinimumItemsAmountOfSet:
                case ChallengeCraftRequirementType.MinimumItemsAmountOfQuality:
                case ChallengeCraftRequirementType.MinimumOrbsAmountWithStat:
                case ChallengeCraftRequirementType.MinimumAverageUpgradeLevel:
                case ChallengeCraftRequirementType.MinimumAveragePotential:
				case ChallengeCraftRequirementType.MinimumPotential:
                case ChallengeCraftRequirementType.MinimumItemsWithEquipSlot:
                case ChallengeCraftRequirementType.MinimumUpgradeLevel:
                // SlotsNumber counts as a minimum because AreMeetingConditionForFilledSlots
                // requires at least MinimumLimit filled slots.
                case ChallengeCraftRequirementType.SlotsNumber:
					return MinimumLimit;

				case ChallengeCraftRequirementType.MaximumDifferentSets:
                case ChallengeCraftRequirementType.MaximumItemsAmountOfSet:
                case ChallengeCraftRequirementType.MaximumItemsAmountOfQuality:
                case ChallengeCraftRequirementType.MaximumOrbsAmountWithStat:
                case ChallengeCraftRequirementType.MaximumAverageUpgradeLevel:
                case ChallengeCraftRequirementType.MaximumAveragePotential:
				case ChallengeCraftRequirementType.MaximumPotential:
                case ChallengeCraftRequirementType.MaximumItemsWithEquipSlot:
                case ChallengeCraftRequirementType.MaximumUpgradeLevel:
					return MaximumLimit;
            }

            // Any type not listed above falls through to 0.
            return 0;
		}

		/// <summary>
        /// Returns if both current crafting requirements are valid in order to be fulfilled.
		/// </summary>
		/// <value>The is active.</value>
		public bool IsActive
		{
			get
			{
				// The set, quality, orb-stat and equip-slot kinds are active when their limit is
				// positive and their target is set; they ignore Data.IsActiveSelf. For example,
				// MinimumItemsAmountOfSet with MinimumLimit 2 and SetID 0 is inactive.
				switch (RequirementType)
				{
                    case ChallengeCraftRequirementType.MinimumItemsAmountOfSet:
                        return MinimumLimit > 0 && SetID != 0;
                        
                    case ChallengeCraftRequirementType.MaximumItemsAmountOfSet:
                        return MaximumLimit > 0 && SetID != 0;

					case ChallengeCraftRequirementType.MinimumItemsAmountOfQuality:
                        return MinimumLimit > 0 && RequiredItemQuality != GearItem.ItemQuality.Unknown;

                    case ChallengeCraftRequirementType.MaximumItemsAmountOfQuality:
                        return MaximumLimit > 0 && RequiredItemQuality != GearItem.ItemQuality.Unknown;

					case ChallengeCraftRequirementType.MinimumOrbsAmountWithStat:
						return MinimumLimit > 0 && RequiredOrbStatType != GearItem.StatType.Unknown;

					case ChallengeCraftRequirementType.MaximumOrbsAmountWithStat:
						return MaximumLimit > 0 && RequiredOrbStatType != GearItem.StatType.Unknown;

                    case ChallengeCraftRequirementType.MinimumItemsWithEquipSlot:
                        return MinimumLimit > 0 && RequiredEquipSlot != GearItem.EquipSlot.Unknown;

                    case ChallengeCraftRequirementType.MaximumItemsWithEquipSlot:
                        return MaximumLimit > 0 && RequiredEquipSlot != GearItem.EquipSlot.Unknown;

                    case ChallengeCraftRequirementType.MinimumDifferentSets:
					case ChallengeCraftRequirementType.MinimumAverageUpgradeLevel:
					case ChallengeCraftRequirementType.MinimumAveragePotential:
					case ChallengeCraftRequirementType.MinimumPotential:
                    case ChallengeCraftRequirementType.MinimumUpgradeLevel:
                    case ChallengeCraftRequirementType.SlotsNumber:
						// These kinds have no separate target, so they also need the data's own
						// IsActiveSelf flag on top of a positive limit.
						return Data.IsActiveSelf && MinimumLimit > 0;

					case ChallengeCraftRequirementType.MaximumDifferentSets:
					case ChallengeCraftRequirementType.MaximumAverageUpgradeLevel:
					case ChallengeCraftRequirementType.MaximumAveragePotential:
					case ChallengeCraftRequirementType.MaximumPotential:
                    case ChallengeCraftRequirementType.MaximumUpgradeLevel:
						return Data.IsActiveSelf && MaximumLimit > 0;
				}
				// An unlisted kind is never active, so every check on it passes.
				return false;
			}
		}

        #region Check Global Requirements

        /// <summary>
        /// Checks a single item against the per-item kinds only: its TotalPotential or Level must
        /// lie within the limit. An inactive requirement accepts anything and a null item is
        /// rejected. Parts and usable items are accepted before any limit is compared.
        /// </summary>
        public bool IsMeetingGlobalRequirements(IItemModel item)
		{
            if (!IsActive)
                return true;

            if (item == null)
                return false;

            if (item.IsPart)
                return true;

            if (item.IsUsable())
                return true;

			// Only the four per-item kinds compare values here; with MinimumUpgradeLevel 5, an
			// item at Level 4 fails. Counting and averaging kinds return true and are left to
			// AreMeetingConditions.
			switch (RequirementType)
			{
				case ChallengeCraftRequirementType.MinimumPotential:
					return item.TotalPotential >= MinimumLimit;

				case ChallengeCraftRequirementType.MaximumPotential:
					return item.TotalPotential <= MaximumLimit;

                case ChallengeCraftRequirementType.MinimumUpgradeLevel:
                    return item.Level >= MinimumLimit;

                case ChallengeCraftRequirementType.MaximumUpgradeLevel:
                    return item.Level <= MaximumLimit;
            }
            return true;
		}

		#endregion Check Global Requirements

		#region Process Conditions for items

		/// <summary>
		/// Runs every processor in sequence and stops at the first false. Each processor passes any
		/// kind but its own, so at most one of them evaluates the items, and the order does not
		/// change the result. insertedItems must not be null, because the matching processor reads
		/// it.
		/// </summary>
		public bool AreMeetingConditions(List<IItemModel> insertedItems)
		{
			/*
			 * Each time we need to check that the conditions are met in order to trigger recipe's logic.
			 */
            if (!IsActive)
                return true;

            if (!AreMeetingConditionForFilledSlots(insertedItems))
                return false;

            if (!AreMeetingConditionForTypeMinimumPotential(insertedItems))
                return false;

            if (!AreMeetingConditionForTypeMaximumPotential(insertedItems))
                return false;
			
			if (!AreMeetingConditionForTypeMinimumItemsAmountOfSet(insertedItems))
                return false;

			if (!AreMeetingConditionForTypeMaximumItemsAmountOfSet(insertedItems))
                return false;

			if (!AreMeetingConditionForTypeMinimumItemsAmountOfQuality(insertedItems))
                return false;

			if (!AreMeetingConditionForTypeMaximumItemsAmountOfQuality(insertedItems))
                return false;
            
			if (!AreMeetingConditionForTypeMaximumAveragePotential(insertedItems))
                return false;
            
			if (!AreMeetingConditionForTypeMinimumAveragePotential(insertedItems))
                return false;

            if (!AreMeetingConditionForMinimumOrbsOfType(insertedItems))
                return false;

            if (!AreMeetingConditionForMaximumOrbsOfType(insertedItems))
                return false;
            
			if (!AreMeetingConditionForTypeMinimumDifferentSets(insertedItems))
                return false;

			if (!AreMeetingConditionForTypeMaximumDifferentSets(insertedItems))
                return false;
            
			if (!AreMeetingConditionForTypeMinimumAverageUpgradeLevel(insertedItems))
				return false;

			if (!AreMeetingConditionForTypeMaximumAverageUpgradeLevel(insertedItems))
				return false;

            if (!AreMeetingConditionForMaximumItemsWithEquipSlot(insertedItems))
                return false;

            if (!AreMeetingConditionForMinimumItemsWithEquipSlot(insertedItems))
                return false;

            if (!AreMeetingConditionForMaximumItemUpgradeLevel(insertedItems))
                return false;

            if (!AreMeetingConditionForMinimumItemUpgradeLevel(insertedItems))
                return false;

            return true;
		}

        #region Processors

        /// <summary>
        /// Each processor has the same shape: pass when the kind is another one, pass when
        /// inactive, then compare an aggregate with the limit. Repeating the IsActive guard keeps
        /// the answer the same when a processor is called on its own.
        /// </summary>
        public bool AreMeetingConditionForTypeMinimumPotential(List<IItemModel> items)
        {
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumPotential))
				return true;

			if (!IsActive)
				return true;
			
			// An empty selection fails outright. A selection holding only parts, usable items or
			// near-zero potentials also fails, because GetMinimumPotential then returns 0 and an
			// active limit is above 0.
			if (items.Count <= 0)
				return false;

			// Example: TotalPotentials 12.5 and 8 with MinimumLimit 10 give a minimum of 8, so the
			// requirement fails.
			return GetMinimumPotential(items) >= MinimumLimit;
        }

        public bool AreMeetingConditionForTypeMaximumPotential(List<IItemModel> items)
        {
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumPotential))
				return true;

			if (!IsActive)
				return true;

			// An empty selection, or one with only parts and usable items, gives 0 and passes,
			// since an active MaximumLimit is positive.
			return GetMaximumPotential(items) <= MaximumLimit;
        }

		public bool AreMeetingConditionForTypeMinimumItemsAmountOfQuality(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumItemsAmountOfQuality))
				return true;

			if (!IsActive)
				return true;

			// Only items that are neither parts nor usable and have RequiredItemQuality count;
			// with MinimumLimit 2 and one such item, this fails.
			return GetItemsWithQuality(items) >= MinimumLimit;
		}

		public bool AreMeetingConditionForTypeMaximumItemsAmountOfQuality(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumItemsAmountOfQuality))
				return true;

			if (!IsActive)
				return true;

			return GetItemsWithQuality(items) <= MaximumLimit;
		}

		public bool AreMeetingConditionForTypeMinimumItemsAmountOfSet(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumItemsAmountOfSet))
				return true;

			if (!IsActive)
				return true;

            // Every item whose WearableSetID equals SetID counts, parts and usable items included.
            return GetmItemsAmountOfSet(items) >= MinimumLimit;
		}

		public bool AreMeetingConditionForTypeMaximumItemsAmountOfSet(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumItemsAmountOfSet))
				return true;

			if (!IsActive)
				return true;

			return GetmItemsAmountOfSet(items) <= MaximumLimit;
		}

		public bool AreMeetingConditionForTypeMinimumAveragePotential(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumAveragePotential))
				return true;

			if (!IsActive)
				return true;

			// An empty selection fails here. A non-empty one whose items are all skipped by
			// GetCurrentAveragePotential averages to 0 and fails in the comparison instead.
			if (items.Count <= 0)
				return false;

			return GetCurrentAveragePotential(items) >= MinimumLimit;
		}

		public bool AreMeetingConditionForTypeMaximumAveragePotential(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumAveragePotential))
				return true;

			if (!IsActive)
				return true;

			// The maximum-average kinds accept an empty selection, while the minimum-average kinds
			// reject it.
			if (items.Count <= 0)
				return true;

			return GetCurrentAveragePotential(items) <= MaximumLimit;
		}

		public bool AreMeetingConditionForTypeMaximumAverageUpgradeLevel(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumAverageUpgradeLevel))
				return true;

			if (!IsActive)
				return true;

			if (items.Count <= 0)
				return true;
			
			return GetAverageUpgradeLevel(items) <= MaximumLimit;
		}

		public bool AreMeetingConditionForTypeMinimumAverageUpgradeLevel(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumAverageUpgradeLevel))
				return true;

			if (!IsActive)
				return true;

			// An empty selection fails. Otherwise only items with a non-zero Level that are
			// neither parts nor usable enter the average.
			if (items.Count <= 0)
				return false;

			return GetAverageUpgradeLevel(items) >= MinimumLimit;
		}

		public bool AreMeetingConditionForTypeMinimumDifferentSets(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumDifferentSets))
				return true;

			if (!IsActive)
				return true;

            // Items without a set add nothing. For example, set IDs 4, 4 and 0 give one distinct
            // set, which fails a MinimumLimit of 2.
            return GetDifferentSets(items) >= MinimumLimit;
		}

		public bool AreMeetingConditionForTypeMaximumDifferentSets(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumDifferentSets))
				return true;

			if (!IsActive)
				return true;

			return GetDifferentSets(items) <= MaximumLimit;
		}

		public bool AreMeetingConditionForMinimumOrbsOfType(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumOrbsAmountWithStat))
				return true;

			if (!IsActive)
				return true;

			// Only items flagged IsOrb count, and each is compared to RequiredOrbStatType through
			// GetOrbType.
			return GetAmountOfOrbsOfType(items) >= MinimumLimit;
		}

		public bool AreMeetingConditionForMaximumOrbsOfType(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumOrbsAmountWithStat))
				return true;

			if (!IsActive)
				return true;

			return GetAmountOfOrbsOfType(items) <= MaximumLimit;
		}

		public bool AreMeetingConditionForMinimumItemsWithEquipSlot(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumItemsWithEquipSlot))
				return true;

			if (!IsActive)
				return true;

			// Slot matches are counted over all items, parts and usable items included.
			return GetItemsWithEquipSlot(items) >= MinimumLimit;
		}

		public bool AreMeetingConditionForMaximumItemsWithEquipSlot(List<IItemModel> items)
		{
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumItemsWithEquipSlot))
				return true;

			if (!IsActive)
				return true;

			return GetItemsWithEquipSlot(items) <= MaximumLimit;
		}

        public bool AreMeetingConditionForMinimumItemUpgradeLevel(List<IItemModel> items)
        {
			if (!RequirementType.Equals(ChallengeCraftRequirementType.MinimumUpgradeLevel))
				return true;

			if (!IsActive)
				return true;

			// An empty selection fails. A non-empty one whose items all have Level 0 gets 0 from
			// GetMinimumUpgradeLevel and fails as well.
			if (items.Count <= 0)
				return false;

			// Example: levels 0, 5 and 3 give a minimum of 3, because the level-0 item is skipped;
			// with MinimumLimit 4 this fails.
			return GetMinimumUpgradeLevel(items) >= MinimumLimit;
        }

        public bool AreMeetingConditionForMaximumItemUpgradeLevel(List<IItemModel> items)
        {
            if (!RequirementType.Equals(ChallengeCraftRequirementType.MaximumUpgradeLevel))
                return true;

            if (!IsActive)
                return true;

            // Takes the highest Level over all items, parts, usable items and level-0 items
            // included; an empty selection gives 0 and passes.
            return GetMaximumUpgradeLevel(items) <= MaximumLimit;
        }

        public bool AreMeetingConditionForFilledSlots(List<IItemModel> items)
        {
			if (!RequirementType.Equals(ChallengeCraftRequirementType.SlotsNumber))
				return true;
			
			if (!IsActive)
				return true;

            // Called without a met-list, so the count is simply items.Count; for example, 2 items
            // against MinimumLimit 3 fail.
            return GetFilledSlotsCount(items) >= MinimumLimit;
        }

		#endregion

		#endregion Process Conditions for items

		#region Process Current Values for items

        /// <summary>
        /// Gets items current min upgrade level.
        /// </summary>
        /// <returns>The min upgrade level.</returns>
        private int GetMinimumUpgradeLevel(List<IItemModel> items)
        {
            // Items with Level 0 are skipped. Unlike the potential and average helpers, this one
            // does not skip parts or usable items.
            var min = MAX_UPGRADE_LEVEL;

            for (int i = 0, length = items.Count; i < length; i++)
            {
                var item = items[i];

                if (item.Level == 0)
                    continue;

                min = Mathf.Min(min, item.Level);
            }

            // Reporting the untouched starting value as 0 turns "no levelled item" into a value
            // below any positive minimum.
            return min == MAX_UPGRADE_LEVEL ? 0 : min;
        }

        /// <summary>
        /// Gets items current max upgrade level.
        /// </summary>
        /// <returns>The max upgrade level.</returns>
		private int GetMaximumUpgradeLevel(List<IItemModel> items)
		{
			// Starting at 0 means an empty list returns 0.
			var max = 0;

			for (int i = 0, length = items.Count; i < length; i++)
			{
				var item = items[i];
				max = Mathf.Max(max, item.Level);
			}

			return max;
		}

        /// <summary>
        /// Gets items current max potential.
        /// </summary>
        /// <returns>The max potential.</returns>
        private float GetMaximumPotential(List<IItemModel> items)
		{
			// Parts and usable items are skipped, and 0 is returned when nothing else remains.
			var max = 0f;

			for (int i = 0, length = items.Count; i < length; i++)
			{
				var item = items[i];

                if (item.IsPart)
                    continue;

                if (item.IsUsable())
                    continue;

                max = Mathf.Max(max, item.TotalPotential);
			}

			return max;
        }

        /// <summary>
        /// Gets items current min potential.
        /// </summary>
        /// <returns>The min potential.</returns>
        private float GetMinimumPotential(List<IItemModel> items)
		{
			var min = MAX_POTENTIAL;

			for (int i = 0, length = items.Count; i < length; i++)
			{
				var item = items[i];

				if (item.IsUsable())
					continue;

                if (item.IsPart)
                    continue;

                // Items whose TotalPotential is within 0.09 of zero are left out, so they cannot
                // pull the minimum down to 0; for example, 0, 12.5 and 8 give 8.
                if (GMath.AlmostEquals(item.TotalPotential, 0f, 0.09f))
                    continue;

                min = Mathf.Min(min, item.TotalPotential);
			}

			// A result still near MAX_POTENTIAL means no item qualified, and it is reported as 0.
			return GMath.AlmostEquals(min, MAX_POTENTIAL, 0.1f) ? 0f : min;
        }

        /// <summary>
        /// Gets items current average potential.
        /// </summary>
        /// <returns>The current average potential.</returns>
        private float GetCurrentAveragePotential(List<IItemModel> items)
		{
			var accumulatedPotential = 0f;
			var amount = 0f;

			for (int i = 0, length = items.Count; i < length; i++)
			{
				var item = items[i];

				// The skip tests Potential for exactly 0, while the sum below adds TotalPotential.
				// An item with zero Potential therefore adds nothing, whatever its TotalPotential.
				if (item.Potential == 0)
					continue;

                if (item.IsPart)
                    continue;

                if (item.IsUsable())
                    continue;

                amount++;
				accumulatedPotential += item.TotalPotential;
			}

			// amount only holds whole counts, so this tolerance check is a zero test that keeps
			// the division from running on 0.
			if (GMath.AlmostEquals(amount, 0f, 0.1f))
				return 0f;

			// Example: TotalPotentials 10 and 15 average to 12.5, which is then passed through
			// SubChallengeCraft.TruncatePotential.
			return SubChallengeCraft.TruncatePotential(accumulatedPotential / amount);
        }

        /// <summary>
        /// Gets items current average upgrade level.
        /// </summary>
        /// <returns>The average upgrade level.</returns>
        private int GetAverageUpgradeLevel(List<IItemModel> items)
		{
			float accumulatedUpgradeLevel = 0f;
			float amount = 0f;

			for (int i = 0, length = items.Count; i < length; i++)
			{
				var item = items[i];

				// Level-0 items, parts and usable items are left out of both the sum and the
				// count.
				if (item.Level == 0)
					continue;

                if (item.IsPart)
                    continue;

                if (item.IsUsable())
                    continue;

                amount++;
				accumulatedUpgradeLevel += item.Level;
			}

			if (GMath.AlmostEquals(amount, 0f, 0.1f))
				return 0;
            
			// The cast drops the fraction: levels 3 and 4 average 3.5 and report 3, so a
			// MinimumAverageUpgradeLevel of 4 fails.
			return (int)(accumulatedUpgradeLevel / amount);
        }

        /// <summary>
        /// Gets the amount of orbs in the current items, with a particular orb type (defense, physical, magical, etc).
        /// </summary>
        /// <returns>The amount of orbs of type.</returns>
        private int GetAmountOfOrbsOfType(List<IItemModel> items)
        {
			var counter = 0;

            for (int i = 0, length = items.Count; i < length; i++)
            {
                var item = items[i];

                if (!item.IsOrb)
                    continue;
                
                // Orbs whose type differs from RequiredOrbStatType are skipped, so the result is
                // the count of matching orbs only.
                if (item.GetOrbType().Equals(RequiredOrbStatType))
                    counter++;
            }

			return counter;
        }

        /// <summary>
        /// Gets the amount of determined gear set the items have.
        /// </summary>
        /// <returns>The amount of items which belongs to a determined gear set.</returns>
		private int GetmItemsAmountOfSet(List<IItemModel> items)
		{
			var amount = 0;

			for (int i = 0, length = items.Count; i < length; i++)
			{
				var item = items[i];

				// Items without a set carry ID 0 and do not match while the requirement is active,
				// because IsActive requires a non-zero SetID.
				if (item.WearableSetID == SetID)
					amount++;
			}

			return amount;
		}

        /// <summary>
        /// Gets the amount of different sets in the current items.
        /// </summary>
        /// <returns>The amount of different sets.</returns>
		private int GetDifferentSets(List<IItemModel> items)
		{
			// Distinct IDs are collected in a list searched with Contains, so each item is
			// compared against the IDs already found.
			var difSets = new List<uint>();

			for (int i = 0, length = items.Count; i < length; i++)
			{
				var item = items[i];

				if (item.WearableSetID == 0)
					continue;

				if (difSets.Contains(item.WearableSetID))
					continue;

				difSets.Add(item.WearableSetID);
			}

			return difSets.Count;
        }

        /// <summary>
        /// Gets the amount of items with the required slot.
        /// </summary>
        /// <returns>The items with slot.</returns>
        private int GetItemsWithEquipSlot(List<IItemModel> items)
        {            
			var counter = 0;

			for (int i = 0, length = items.Count; i < length; i++)
			{
                var item = items[i];

				if (item.Slot.Equals(RequiredEquipSlot))
                    counter++;
			}

			return counter;
        }

		/// <summary>
		/// Counts items that are neither parts nor usable and whose Quality equals
		/// RequiredItemQuality.
		/// </summary>
		private int GetItemsWithQuality(List<IItemModel> items)
        {
			var counter = 0;

			for (int i = 0, length = items.Count; i < length; i++)
			{
                var item = items[i];

                if (item.IsPart)
                    continue;

                if (item.IsUsable())
                    continue;

                if (item.Quality.Equals(RequiredItemQuality))
                    counter++;
			}

			return counter;
        }

        #endregion Process Current Values for items

        #region Get Description and Text for Crafting

        /// <summary>
        /// Gets the filled slots, the total inserted items amount.
        /// </summary>
        /// <returns>The filled slots count.</returns>
        /// <param name="items">Items.</param>
        /// <param name="amountsMetList">Amounts met list.</param>
        private int GetFilledSlotsCount(List<IItemModel> items, List<bool> amountsMetList = null)
        {
            // With no met-list, the inserted item count is returned. Otherwise only true entries
            // count: true, false, true gives 2, whatever items holds.
            if (amountsMetList == null)
                return items.Count;

            var counter = 0;

            for (int i = 0; i < amountsMetList.Count; i++)
            {
                if (amountsMetList[i])
                    counter++;
            }

            return counter;
        }

        /// <summary>
        /// Gets the string and the current condition.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="items">Items.</param>
        /// <param name="amountsMetList">Amounts met list.</param>
		public string GetString(List<IItemModel> items, List<bool> amountsMetList = null)
        {
			// Every aggregate is computed up front whatever the kind, so items must be non-null
			// even though only one value is used.
			int        fSlotsCount = GetFilledSlotsCount(items, amountsMetList);
			int        amountOfItemsOfSets = GetmItemsAmountOfSet(items);
			float      maxPotential = GetMaximumPotential(items);
			float      minPotential = GetMinimumPotential(items);
			float      currentPotential = GetCurrentAveragePotential(items);
			int        currentUpgradeLevel = GetAverageUpgradeLevel(items);
			int        currentAmountOfOrbsOfType = GetAmountOfOrbsOfType(items);
			int        itemsWithEquipSlot = GetItemsWithEquipSlot(items);
			int        itemsWithQuality = GetItemsWithQuality(items);
            int        difSets = GetDifferentSets(items);
			int        minItemUpgradeLevel = GetMinimumUpgradeLevel(items);
			int        maxItemUpgradeLevel = GetMaximumUpgradeLevel(items);

			// Each case formats localized text for its limit and adds a "(current/limit)" suffix
			// in a rich-text color tag only while the requirement is unmet. Example:
			// MinimumDifferentSets 3 with one distinct set adds "(1/3)". IsActive is not consulted
			// here.
			switch (RequirementType)
            {
				case ChallengeCraftRequirementType.MinimumDifferentSets:
					return string.Format(TWO_ELEMENTS_FORMAT,
										 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_DIFF_SET_AMOUNT", MinimumLimit),
										 difSets < MinimumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", difSets, MinimumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MaximumDifferentSets:
					return string.Format(TWO_ELEMENTS_FORMAT,
										 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_DIFF_SET_AMOUNT", MaximumLimit),
										 difSets > MaximumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", difSets, MaximumLimit)
										 : string.Empty);
				
				case ChallengeCraftRequirementType.MinimumItemsAmountOfSet:
					// The set kinds show the upper-cased set name from the world's set table in
					// place of a localized description.
					return string.Format(THREE_ELEMENTS_FORMAT,
										 GameMaster.World.WearableSets.GetSetName(SetID).ToUpperInvariant(),
										 MinimumLimit,
										 amountOfItemsOfSets < MinimumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", amountOfItemsOfSets, MinimumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MaximumItemsAmountOfSet:
					return string.Format(THREE_ELEMENTS_FORMAT,
										 GameMaster.World.WearableSets.GetSetName(SetID).ToUpperInvariant(),
										 MaximumLimit,
										 amountOfItemsOfSets > MaximumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", amountOfItemsOfSets, MaximumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MinimumItemsAmountOfQuality:
					return string.Format(TWO_ELEMENTS_FORMAT,
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_QUALITY_AMOUNT",
										                          Lexicon.GetItemQuality(RequiredItemQuality).ToLowerInvariant(),
						                                          MinimumLimit), 
										 itemsWithQuality < MinimumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", itemsWithQuality, MinimumLimit)
					                                    : string.Empty);

				case ChallengeCraftRequirementType.MaximumItemsAmountOfQuality:
					return string.Format(TWO_ELEMENTS_FORMAT,
										 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_QUALITY_AMOUNT",
															  Lexicon.GetItemQuality(RequiredItemQuality).ToLowerInvariant(),
															  MaximumLimit),
										 itemsWithQuality > MaximumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", itemsWithQuality, MaximumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MinimumOrbsAmountWithStat:
					return string.Format(TWO_ELEMENTS_FORMAT,						 
										 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_ORB_TYPE_AMOUNT",
															  Lexicon.GetStatAbbreviation(RequiredOrbStatType).ToLowerInvariant(),
															  MinimumLimit),
										 currentAmountOfOrbsOfType < MinimumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", currentAmountOfOrbsOfType, MinimumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MaximumOrbsAmountWithStat:
					return string.Format(TWO_ELEMENTS_FORMAT,
										 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_ORB_TYPE_AMOUNT",
															  Lexicon.GetStatAbbreviation(RequiredOrbStatType).ToLowerInvariant(),
															  MaximumLimit),
										 currentAmountOfOrbsOfType > MaximumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", currentAmountOfOrbsOfType, MaximumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MinimumAverageUpgradeLevel:
					return string.Format(TWO_ELEMENTS_FORMAT,
										 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_AVG_LEVEL", MinimumLimit), 
										 currentUpgradeLevel < MinimumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", currentUpgradeLevel, MinimumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MaximumAverageUpgradeLevel:
					return string.Format(TWO_ELEMENTS_FORMAT,
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_AVG_LEVEL", MaximumLimit),
										 currentUpgradeLevel > MaximumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", currentUpgradeLevel, MaximumLimit)
										 : string.Empty);

				// currentPotential is a float, so the suffix can show fractions, e.g. "(7.5/10)".
				case ChallengeCraftRequirementType.MinimumAveragePotential:
					return string.Format(TWO_ELEMENTS_FORMAT, 
						                 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_AVG_POTENTIAL", MinimumLimit),
					                     currentPotential < MinimumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", currentPotential, MinimumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MaximumAveragePotential:
					return string.Format(TWO_ELEMENTS_FORMAT,
						                 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_AVG_POTENTIAL", MaximumLimit),
					                     currentPotential > MaximumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", currentPotential, MaximumLimit)
                                         : string.Empty);

				// minPotential comes from the same helper the MinimumPotential check uses, so an
				// empty or all-skipped selection shows 0 here.
				case ChallengeCraftRequirementType.MinimumPotential:
					return string.Format(TWO_ELEMENTS_FORMAT, 
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_POTENTIAL", MinimumLimit),
										 minPotential < MinimumLimit
                                         ? string.Format("<color=#676767FF>({0}/{1})</color>", minPotential, MinimumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MaximumPotential:
					return string.Format(TWO_ELEMENTS_FORMAT,
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_POTENTIAL", MaximumLimit),
					                     maxPotential > MaximumLimit
                                         ? string.Format("<color=#676767FF>({0}/{1})</color>", maxPotential, MaximumLimit)
					                     : string.Empty);

				// When a met-list is passed, fSlotsCount counts its true entries, while
				// AreMeetingConditionForFilledSlots counts the inserted items.
				case ChallengeCraftRequirementType.SlotsNumber:
					return string.Format(TWO_ELEMENTS_FORMAT, 
										 Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_FILLED_SLOTS", MinimumLimit),
										 fSlotsCount < MinimumLimit
										 ? string.Format("<color=#676767FF>({0}/{1})</color>", fSlotsCount, MinimumLimit)
										 : string.Empty);

				case ChallengeCraftRequirementType.MinimumItemsWithEquipSlot:
					return string.Format(TWO_ELEMENTS_FORMAT,
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_SLOT",
										                      Lexicon.GetEquipSlot(RequiredEquipSlot).ToLowerInvariant(),
                                                              MinimumLimit),
                                         itemsWithEquipSlot < MinimumLimit
                                         ? string.Format("<color=#676767FF>({0}/{1})</color>", itemsWithEquipSlot, MinimumLimit)
					                     : string.Empty);

				case ChallengeCraftRequirementType.MaximumItemsWithEquipSlot:
					return string.Format(TWO_ELEMENTS_FORMAT,
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_SLOT",
										                      Lexicon.GetEquipSlot(RequiredEquipSlot).ToLowerInvariant(),
                                                              MaximumLimit),
                                         itemsWithEquipSlot > MaximumLimit
                                         ? string.Format("<color=#676767FF>({0}/{1})</color>", itemsWithEquipSlot, MaximumLimit)
										 : string.Empty);

                // The suffix uses the same minimum that
                // AreMeetingConditionForMinimumItemUpgradeLevel compares, so for an active
                // requirement it appears exactly when that check fails.
                case ChallengeCraftRequirementType.MinimumUpgradeLevel:
                    return string.Format(TWO_ELEMENTS_FORMAT,
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN_LEVEL", MinimumLimit),
                                         minItemUpgradeLevel < MinimumLimit
                                         ? string.Format("<color=#676767FF>({0}/{1})</color>", minItemUpgradeLevel, MinimumLimit)
                                         : string.Empty);

                case ChallengeCraftRequirementType.MaximumUpgradeLevel:
                    return string.Format(TWO_ELEMENTS_FORMAT,
                                         Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX_LEVEL", MaximumLimit),
					                     maxItemUpgradeLevel > MaximumLimit
                                         ? string.Format("<color=#676767FF>({0}/{1})</color>", maxItemUpgradeLevel, MaximumLimit)
                                         : string.Empty);
            }

            // Unlisted kinds produce no text.
            return string.Empty;
        }

        #endregion Get Description and Text for Crafting
	}
}
