using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Chest, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ChestData
	{
		public bool Active;
		public int ChestRollGraphicId;
		public DropRatesData DropRates;
		public long GiftboxId;
		public uint Id;
		public List<ItemData> Items = new List<ItemData>();
		public int JumpingChestGraphicId;
		public ChestKind Kind;
		public int LegendaryRollGraphicId;
		public string Name;
		public bool NewItems;
		public int PreviewPriority;
		public int PriceBasic;
		public int PricePremium;
		public int PricePremiumX10;
		public string Text1;
		public string Text2;
	}
}
