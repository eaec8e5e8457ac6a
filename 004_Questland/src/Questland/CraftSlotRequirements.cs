/*
 * Checks whether an inventory item can fill one crafting slot, reading each rule from the wrapped
 * slot data and reporting the first failed rule as localized text. IsMeetingRequirements first
 * runs the type checks in IsMeetingTypeRequirement, then the amount and level checks, and stops at
 * the first failure. Failure text goes through SetWarning into the static LastErrorResult, which
 * every instance shares, so a caller should read it right after the check it cares about.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class CraftSlotRequirements : DataObject<CraftSlotRequirementsData>
	{
		/// <summary>
		/// Static, so every instance shares it; it holds the text of the latest stored failure, or
		/// empty after an empty slot is checked.
		/// </summary>
		public static string LastErrorResult = string.Empty;

		public virtual bool IsEmpty
		{
			get { return Data.IsEmpty; }
		}

		public GearItem Item
		{
			get
			{
				// A zero or negative template id means the slot names no fixed item, so no
				// template item is built.
				if (Data.TemplateID <= 0)
					return null;

				return GearItem.CreateItem((uint) Data.TemplateID, Amount);
			}
		}
		
		public GearItem.ItemQuality QualityToChoose { get { return Data.ItemQuality; } }
		
		public int Amount { get { return Data.Amount; }}
		
		public int BoostLevel { get { return Data.BoostLevel; }}
		
		public int EnhanceLevel { get { return Data.EnhanceLevel; }}
		
		public bool GearOnly { get { return Data.GearOnly; }}
		
		public bool OrbOnly { get { return Data.OrbOnly; }}
		
		public bool PartOnly { get { return Data.PartOnly; }}
		
		public int UpgradeLevel { get { return Data.UpgradeLevel; }}

		public uint WearableSetID { get { return Data.WearableSetID; } }
		
		public GearItem.StatType RequiredOrbStat { get { return Data.RequiredOrbStat; }}
		
		public GearItem.EquipSlot RequairedSlot { get { return Data.RequairedSlot; }}

		/// <summary>
		/// Rules run in a fixed order: template, gear, orb, part, quality, slot, orb stat. The
		/// first failure returns false after storing its warning when setWarning is true, and an
		/// Unknown quality, slot or stat skips that rule.
		/// </summary>
		public virtual bool IsMeetingTypeRequirement(IItemModel item, bool setWarning = true)
		{
			if (IsEmpty)
			{
				// An empty slot accepts any item and clears the shared warning text.
				SetWarning(LastErrorResult = string.Empty);
				return true;
			}

			if (Item != null)
			{
				//item TemplateID
				if (!Item.TemplateID.Equals(item.TemplateID))
				{
					if (setWarning)
					{
						SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_ITEM", Item.Name));
					}

					return false;
				}
			}

			if (GearOnly && !item.IsWearable())
			{
				if (setWarning)
				{
					SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_TYPE", Lexicon.GetByTextTag("B_GEAR")));
				}

				return false;
			}

			// item is orb
			if (OrbOnly && !item.IsOrb)
			{
				if (setWarning)
				{
					SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_TYPE", Lexicon.GetByTextTag("T_ORB")));
				}

				return false;
			}

			// item is part
			if (PartOnly && !item.IsPart)
			{
				if (setWarning)
				{
					SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_TYPE", Lexicon.GetByTextTag("T_PART")));
				}

				return false;
			}

			// item quality
			if (!QualityToChoose.Equals(GearItem.ItemQuality.Unknown))
			{
				if (!QualityToChoose.Equals(item.Quality))
				{
					if (setWarning)
					{
						SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_QUALITY", Lexicon.GetItemQuality(QualityToChoose)));
					}

					return false;
				}
			}

			if (!RequairedSlot.Equals(GearItem.EquipSlot.Unknown))
			{
				//item required slot
				if (!RequairedSlot.Equals(item.Slot))
				{
					if (setWarning)
					{
						SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_SLOT", Lexicon.GetEquipSlot(RequairedSlot)));
					}

					return false;
				}
			}

			//item RequiredOrbStat != unknown
			if (!RequiredOrbStat.Equals(GearItem.StatType.Unknown))
			{
				if (!item.IsOrb || !RequiredOrbStat.Equals(item.GetOrbType()))
				{
					if (setWarning)
					{
						SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_ORB_STAT", Lexicon.GetStatShortcut(RequiredOrbStat)));
					}

					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Type rules run first with warnings on, then amount and levels. Example: Amount 3 against
		/// an item holding 2 fails; a level rule of 0 is skipped, and an item level equal to the
		/// requirement passes.
		/// </summary>
		public virtual bool IsMeetingRequirements(IItemModel item, bool setWarning = true)
		{
			if (!IsMeetingTypeRequirement(item))
				return false;
			//item amount
			if (Amount > item.Amount)
			{
				if (setWarning)
				{
					SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_AMOUNT", Amount));
				}

				return false;
			}

			//item upgrade level
			if (UpgradeLevel > 0)
			{
				if (UpgradeLevel > item.Level)
				{
					if (setWarning)
					{
						SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_UPGRADE_LEVEL", UpgradeLevel));
					}

					return false;
				}
			}

			//item boost level
			if (BoostLevel > 0)
			{
				if (BoostLevel > item.BoostLevel)
				{
					if (setWarning)
					{
						SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_BOOST_LEVEL", BoostLevel));
					}

					return false;
				}
			}

			//item enhance level
			if (EnhanceLevel > 0)
			{
				if (EnhanceLevel > item.EnhanceLevel)
				{
					if (setWarning)
					{
						SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_ENHANCE_LEVEL", EnhanceLevel));
					}

					return false;
				}
			}

			//item emblem id
			if (WearableSetID > 0 && WearableSetID != item.WearableSetID)
			{
				if (setWarning)
				{
					var emblem = GameMaster.World.WearableSets.GetById(WearableSetID);
					if(emblem == null)
					{
						GLog.Warning("Emblem of craft requirement is null");
						return false;
					}
					SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_WEARABLE_ITEM_SET", emblem.Name));
				}

				return false;
			}

			return true;
		}

		protected void SetWarning(string text)
		{
			// Warnings are stored only for slots without a fixed template item; with a template
			// set, LastErrorResult keeps its previous text.
			if (Item != null)
				return;
			LastErrorResult = text;
		}
	}
}
