/*
 * Holds one barter shop's server data as plain public fields: timing and display settings, tab
 * names, and the offers. Each offer has its item, price, limits and price thresholds. Every class
 * is [Serializable] and every list starts empty, so a parser can add to the lists without null
 * checks.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of BarterShop, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BarterShopData
	{
		[Serializable]
		public class BarterShopOfferData
		{
			[Serializable]
			public class Threshold
			{
				public uint ItemID;
				public int Amount;
				public int Price;
				public int Limit;
			}


			public int BuyLimit;
			public int BuyLimitDaily;
			public uint CurrencyTemplateID;
			public int ID;
			public bool IsLimitedDaily;
			public ItemData Item;
			public int Order;
			public int Price;
			public int RequiredLevel;
			public int Tab;
			public List<Threshold> Thresholds = new List<Threshold>();
		}


		public int BuyLimit;
		public int BuyLimitDaily;
		public ItemData Currency;
		public uint CurrencyTemplateID;
		public double EndTimeStamp;
		public int ID;
		public bool IsLimitedDaily;
		public int Item;
		public List<BarterShopOfferData> Offers = new List<BarterShopOfferData>();
		public int Order;
		public int Price;
		public int RequiredLevel;
		public bool ShowTimer;
		public double StartTimeStamp;
		public int Tab;
		public List<string> Tabs = new List<string>();
		public List<BarterShopData.BarterShopOfferData.Threshold> Thresholds = new List<BarterShopData.BarterShopOfferData.Threshold>();
		public int TopBarGraphicID;
		public BarterShopType Type;
	}
}
