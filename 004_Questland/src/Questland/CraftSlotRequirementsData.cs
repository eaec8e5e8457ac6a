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
		public int EnhanceLevel;
		public bool GearOnly;
		public bool IsEmpty;
		public GearItem.ItemQuality ItemQuality;
		public bool OrbOnly;
		public bool PartOnly;
		public GearItem.EquipSlot RequairedSlot;
		public GearItem.StatType RequiredOrbStat;
		public int TemplateID;
		public int UpgradeLevel;
		public uint WearableSetID;
	}
}
