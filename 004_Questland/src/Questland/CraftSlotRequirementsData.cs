using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of CraftSlotRequirements, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class CraftSlotRequirementsData
	{
		public int Amount;
		public int BoostLevel;
		public List<object> Components = new List<object>();
		public int ConfirmationType;
		public bool ConfirmationWasDisplayed;
		public int EnhanceLevel;
		public bool GearOnly;
		public uint ID;
		public bool IsEmpty;
		public bool IsEvent;
		public GearItem.ItemQuality ItemQuality;
		public int MergeDone;
		public int MergeLimit;
		public string Name;
		public bool OrbOnly;
		public bool PartOnly;
		public int PriceGold;
		public int PricePremium;
		public GearItem.EquipSlot RequairedSlot;
		public GearItem.StatType RequiredOrbStat;
		public List<object> Results = new List<object>();
		public int TemplateID;
		public int UpgradeLevel;
		public uint WearableSetID;
	}
}
