/*
 * Holds one premium store product: names, amounts, rewards, items, product type, sale type and,
 * for flash sales, a separate FlashSaleData. Its lists start empty.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PremiumStoreProduct, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PremiumStoreProductData
	{
		/// <summary>
		/// Its times mix types: StartTime and EndTime are doubles, while ChangeToSpecialBgTime is a
		/// long.
		/// </summary>
		[Serializable]
		public class FlashSaleData
		{
			public Store.ProductType RegularProductType;
			public string RegularProductID;
			public int RegularProductSubID;
			public int ReqLevelMin;
			public int ReqLevelMax;
			public int IconID;
			public double StartTime;
			public double EndTime;
			public long ChangeToSpecialBgTime;
		}


		public List<PremiumStoreProduct.OfferReward> BoldRewards = new List<PremiumStoreProduct.OfferReward>();
		/// <summary>
		/// Discount is a string, so any number in it needs parsing before use.
		/// </summary>
		public string Discount;
		public int DurationSec;
		public int EnergyAmount;
		public int GoldAmount;
		public int Group;
		public int ID;
		public int Image1;
		public bool IsAvailable;
		public List<ItemData> Items = new List<ItemData>();
		public PremiumStoreProduct.OfferReward MainReward;
		public string Name;
		public string Name1;
		public string Name2;
		public bool NewItems;
		public int PremiumAmount;
		public int Priority;
		public string ProductID;
		public bool Rotator;
		/// <summary>
		/// Unlike the lists, SaleData has no initializer and stays null until assigned, so readers
		/// must check it first.
		/// </summary>
		public FlashSaleData SaleData;
		public Store.SaleType SaleType;
		public int ShowOnList;
		public int SubID;
		public Store.ProductType Type;
		public double UpdateTimestamp;
	}
}
