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
		[Serializable]
		public class DataData
		{
			public int Order;
		}


		public int Active;
		public List<object> Components = new List<object>();
		public CraftConfirmationType ConfirmationType;
		public bool ConfirmationWasDisplayed;
		public DataData Data = new DataData();
		public uint ID;
		public bool IsEvent;
		public int MergeDone;
		public int MergeLimit;
		public string Name;
		public int PriceGold;
		public int PricePremium;
		public List<object> Results = new List<object>();
	}
}
