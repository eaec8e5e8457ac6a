using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of ExtractRecipe, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ExtractRecipeData
	{
		public ItemData Component;
		public int ExtraIn;
		public ItemData ExtraPart;
		public uint ID;
		public bool IsAvailable;
		public bool IsCurrent;
		public string Name;
		public int Paid;
		public int Price;
		public ItemData ResultItem;
	}
}
