using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of SubChallengeCraftRequirement, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class SubChallengeCraftRequirementData
	{
		public bool IsActiveSelf;
		public int MaximumLimit;
		public int MinimumLimit;
		public GearItem.EquipSlot RequiredEquipSlot;
		public GearItem.StatType RequiredOrbStatType;
		public GearItem.ItemQuality RequiredQuality;
		public ChallengeCraftRequirementType RequirementType;
		public uint SetId;
	}
}
