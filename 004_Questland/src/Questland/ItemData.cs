using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of GearItem, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ItemData
	{
		public List<bool> ActiveEffects = new List<bool>();
		public ItemStatsData AdditionalStatsFromReforge = new ItemStatsData();
		public int Amount;
		public int BoostLevel;
		public int CollectionSlot;
		public GearItem.EquipSlot DockOwner;
		public int EnhanceLevel;
		public GearItem.EquipedPlace EquippedOn;
		public long Id;
		public int Level;
		public ItemOrigin Origin;
		public int Owner;
		public int PetEvolveLevel;
		public List<int> PetSkillLevels = new List<int>();
		public int Potential;
		public int ReforgePoints;
		public int ReforgePowderToReturn;
		public uint TemplateID;
		public double UpdateTimestamp;
		public int UpgradeCurrencyLoaded;
		public int UpgradePoints;
		public long UserID;

		/// <summary>The template of the item, looked up by TemplateID among the world's templates.</summary>
		[Newtonsoft.Json.JsonIgnore]
		public ItemTemplateData TemplateData
		{
			get { return GameMaster.World.ItemTemplates.GetTemplateData(TemplateID); }
		}
	}
}
