/*
 * Models one barter shop and its offers from data records. The shop exposes its open window, tabs
 * and main currency, builds Offer wrappers per tab, and schedules a timer that re-requests shop
 * data when the window closes. Each Offer reads the hero's use counts from
 * GameMaster.World.BarterShopComponents by its own ID. When an offer has thresholds, the threshold
 * chosen from those counts overrides the item, price, uses and limit it reports.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class BarterShop: DataObject<BarterShopData>
	{
		private const string DEFAULT_TAB_NAME = "DEFAULT";

		public int ID{get{return Data.ID;}}
		public double StartTimeStamp {get { return Data.StartTimeStamp; }}
		public double EndTimeStamp {get { return Data.EndTimeStamp; }}
		public bool ShowTimer {get { return Data.ShowTimer; }}
		public int TopBarGraphicID {get { return Data.TopBarGraphicID;}}
		public List<string> Tabs
		{
			get
			{
				// An empty Tabs list is filled in place with a single DEFAULT entry, so callers
				// always see at least one tab.
				if (Data.Tabs.Count == 0)
				{
					Data.Tabs.Add(DEFAULT_TAB_NAME);
				}
				return Data.Tabs;
			}
		}

		public BarterShopType Type{get{return Data.Type;}}

		public GearItem Currency
		{
			get
			{
				// A new GearItem is built from the stored item data on every read.
				return DataObject<ItemData>.Create<GearItem>(Data.Currency);
			}
		}

		public List<GearItem> GetItemsCurrencies(int tabIndex)
		{
			List<GearItem> allCurrencies = new List<GearItem>();
			GearItem mainCurrency = Currency;
			if (mainCurrency == null) return allCurrencies;
	
			allCurrencies.Add(Currency);
			// HashSet.Add returns false for a template already seen, so each currency template
			// appears once, with the main currency first.
			HashSet<uint> addedCurrenciesTmpl = new HashSet<uint>(){Currency.TemplateID};
			List<Offer> offers = GetOffers(tabIndex);
			for (int i = 0; i < offers.Count; i++)
			{
				GearItem currencyItem = offers[i].CurrencyItem;
				if (currencyItem == null || !addedCurrenciesTmpl.Add(currencyItem.TemplateID)) continue;
				allCurrencies.Add(currencyItem);
			}

			return allCurrencies;
		}

		public List<Offer> GetOffers(int tabIndex)
		{
			List<Offer> offers=new List<Offer>();

			for (int i = 0; i < Data.Offers.Count; i++)
			{
				if (Data.Offers[i].Tab == tabIndex)
				{
					// Each matching offer gets a fresh Offer wrapper; offers with other tab
					// indexes are skipped.
					offers.Add(DataObject<BarterShopData.BarterShopOfferData>.Create<Offer>(Data.Offers[i]));
				}
			}
			return offers;
		}

		public void SetTimer()
		{
			TimerType timerType = BarterShops.GetTimerType(Type);
			// The old timer for this shop type is removed first, so repeated calls leave at most
			// one; a shop already past EndTimeStamp gets none.
			Timer.RemoveTimer(timerType);
			if (EndTimeStamp - Timer.Timestamp() > 0)
			{
				Timer.AddTimer(timerType, EndTimeStamp - Timer.Timestamp(),
					() =>
					{
						// When the window ends, shop data is requested again and BarterShopEnd is
						// raised once the response arrives.
						GameMaster.Network.SendRequest(new GetBarterShopsRequest(),
							(request) =>
							{
								GameMaster.Events.Rise(GameEventType.BarterShopEnd);
							}, false, true);
					});
			}
		}

		#region SIMPLE CLASSES

		public class Offer : DataObject<BarterShopData.BarterShopOfferData>, IComparable
		{
			public long ID {get { return Data.ID; }}
			public GearItem Item
			{
				get
				{
					BarterShopData.BarterShopOfferData.Threshold threshold = GetCurrentThreshold();
					if (threshold != null)
					{
						// Inside a threshold, the threshold's item and amount replace the offer's
						// base item, as its price replaces the base price.
						return GearItem.CreateItem(threshold.ItemID, threshold.Amount);
					}
					return DataObject<ItemData>.Create<GearItem>(Data.Item);
				}
			}
			public int Price
			{
				get
				{
					BarterShopData.BarterShopOfferData.Threshold threshold = GetCurrentThreshold();
					return threshold != null ? threshold.Price : Data.Price;
				}
			}
			public int Order { get { return Data.Order; } }
			public int Tab { get { return Data.Tab; } }
			public int RequiredLevel { get { return Data.RequiredLevel; } }
			public int Uses
			{
				get
				{
					BarterShopComponent component = GameMaster.World.BarterShopComponents.GetComponent(ID);
					// Daily-limited offers count DailyUses, others Uses; no component means 0.
					int uses = component == null ? 0 : (IsLimitedDaily ? component.DailyUses : component.Uses);

					//Check if having threshold buy limit
					BarterShopData.BarterShopOfferData.Threshold threshold = GetCurrentThreshold();
					if (threshold != null)
					{
						BarterShopData.BarterShopOfferData.Threshold previousTreshold = GetPreviousThreshold();
						// Uses are counted from the previous threshold's limit: with limits 5, 10,
						// 20 and 7 uses, the current threshold is the second, so this returns
						// 7-5=2 while BuyLimit returns 10-5=5.
						return previousTreshold == null ? uses : uses - previousTreshold.Limit;
					}

					return uses;
				}
			}
			public int BuyLimit
			{
				get
				{
					BarterShopData.BarterShopOfferData.Threshold threshold = GetCurrentThreshold();
					if (threshold != null)
					{
						BarterShopData.BarterShopOfferData.Threshold previousTreshold = GetPreviousThreshold();
						return previousTreshold == null ? threshold.Limit : threshold.Limit - previousTreshold.Limit;
					}
					return IsLimitedDaily ? Data.BuyLimitDaily : Data.BuyLimit;
				}
			}
			/// <summary>
			/// A positive daily limit alone makes the offer daily-limited, whatever the flag says.
			/// </summary>
			public bool IsLimitedDaily {get { return Data.BuyLimitDaily > 0 || Data.IsLimitedDaily; }}
			public List<BarterShopData.BarterShopOfferData.Threshold> Thresholds { get { return Data.Thresholds; } }
			public GearItem CurrencyItem { get { return CurrencyTemplateID > 0 ? GearItem.CreateItem(CurrencyTemplateID, 1) : null; } }
			public uint CurrencyTemplateID { get { return Data.CurrencyTemplateID; } }

			public int CompareTo(object obj)
			{
				Offer model=(Offer)obj;
				int heroLevel = GameMaster.Hero.Stats.Level;
				// bool.CompareTo puts false before true, so offers whose RequiredLevel is below
				// the hero's level come first and those at or above it later, each group by Order;
				// at hero level 10 a level 5 offer precedes a level 12 one.
				int levelComparison = (Data.RequiredLevel >= heroLevel).CompareTo((model.Data.RequiredLevel >= heroLevel));
				return (levelComparison == 0 ?
					Data.Order.CompareTo(model.Data.Order) : levelComparison);
			}

			public int TotalAmountLimit()
			{
				List<BarterShopData.BarterShopOfferData.Threshold> thresholds = Thresholds;
				// Without thresholds the whole limit is BuyLimit; with them it is the last
				// threshold's Limit.
				if (thresholds == null || thresholds.Count == 0) return BuyLimit;
				BarterShopData.BarterShopOfferData.Threshold lastTreshold = GetLastThreashold();
				return lastTreshold != null ? lastTreshold.Limit : 0;
			}
			public int TotalUses()
			{
				BarterShopComponent component = GameMaster.World.BarterShopComponents.GetComponent(ID);
				return component == null ? 0 : (IsLimitedDaily ? component.DailyUses : component.Uses);
			}

			private BarterShopData.BarterShopOfferData.Threshold GetCurrentThreshold()
			{
				BarterShopComponent component = GameMaster.World.BarterShopComponents.GetComponent(ID);
				int uses = component == null ? 0 : (IsLimitedDaily ? component.DailyUses : component.Uses);
				// Returns the first threshold whose Limit exceeds the use count, but the last one
				// is returned whenever uses is above 0 and earlier ones were passed; with limits
				// 5, 10 and 25 uses it is the last. No thresholds gives null.
				for (int i = 0; i < Thresholds.Count; i++)
				{
					BarterShopData.BarterShopOfferData.Threshold threshold = Thresholds[i];
					if (uses > 0 && i == Thresholds.Count - 1) return threshold;
					if (uses < threshold.Limit)
					{
						return threshold;
					}
				}

				return null;
			}

			private BarterShopData.BarterShopOfferData.Threshold GetPreviousThreshold()
			{
				BarterShopData.BarterShopOfferData.Threshold currentTreshold = GetCurrentThreshold();

				if (currentTreshold != null)
				{
					int currentTresholdIndex = Thresholds.IndexOf(currentTreshold);
					// IndexOf finds the entry just returned; the first threshold has no
					// predecessor.
					return currentTresholdIndex == 0 ? null : Thresholds[currentTresholdIndex - 1];
				}

				return null;
			}

			private BarterShopData.BarterShopOfferData.Threshold GetLastThreashold()
			{
				List<BarterShopData.BarterShopOfferData.Threshold> thresholds = Thresholds;
				return thresholds == null || thresholds.Count == 0 ? null : thresholds[thresholds.Count-1] ;
			}
		}

		#endregion
	}
}
