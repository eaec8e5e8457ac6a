using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of MergeRecipe, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class MergeRecipeData
	{
		public bool Active;
		public List<CraftSlotRequirementsData> Components = new List<CraftSlotRequirementsData>();
		public CraftConfirmationType ConfirmationType;
		public bool ConfirmationWasDisplayed;
		public uint ID;
		public bool IsEvent;
		public int MergeDone;
		public int MergeLimit;
		public string Name;
		public int Order;
		public int PriceGold;
		public int PricePremium;
		public List<ItemData> Results = new List<ItemData>();
	}
}
