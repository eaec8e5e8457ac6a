/*
 * Keeps every barter shop from data records keyed by shop ID and answers queries about them. A
 * shop counts as open when the current timestamp is at or after StartTimeStamp and before
 * EndTimeStamp. The type-based lookups and currency helpers use only open shops, while
 * GetAllShopsOfType and GetAllShops include closed ones. Static tables map each shop type to its
 * TimerType and QmarkType.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
	public class BarterShops: DictionaryMultiDataContainer<BarterShop, BarterShopData>
	{
		/// <summary>
		/// Types missing here, such as Unknown, fall back to TimerType.None in GetTimerType.
		/// </summary>
		private static readonly Dictionary<BarterShopType, TimerType> TimerTypes = new Dictionary<BarterShopType, TimerType>()
		{
			{BarterShopType.Journey, TimerType.BarterShopJoureny},
			{BarterShopType.DailyTask, TimerType.BarterShopDailyTask},
			{BarterShopType.Event, TimerType.BarterShopEvent},
			{BarterShopType.PVP, TimerType.BarterShopPVP}
		};
		private static readonly Dictionary<BarterShopType, QmarkType> QmarkTypes = new Dictionary<BarterShopType, QmarkType>()
		{
			{BarterShopType.Journey, QmarkType.BarterShopJourney},
			{BarterShopType.DailyTask, QmarkType.BarterShopDailyTask},
			{BarterShopType.Event, QmarkType.BarterShopEvent},
			{BarterShopType.PVP, QmarkType.BarterShopPVP}
		};

		protected override long DataKey (BarterShopData data)
		{
			return data.ID;
		}

		protected override bool AreSame(BarterShopData a, BarterShopData b){return a.ID==b.ID;}
		protected override BarterShop Create(BarterShopData data){
			return DataObject<BarterShopData>.Create<BarterShop>(data);
		}


		public BarterShop GetShop(int id)
		{
			BarterShop barterShop;
			DictObjects.TryGetValue(id, out barterShop);
			return barterShop;
		}

		/// <summary>
		/// Returns the first open shop of the type in dictionary iteration order, or null when none
		/// is open.
		/// </summary>
		public BarterShop GetShop(BarterShopType type)
		{
			double curTimestamp = Timer.Timestamp();
			foreach (KeyValuePair<long, BarterShop> pair in DictObjects.Each())
			{
				BarterShop barterShop = pair.Value;
				if (barterShop.Type == type && curTimestamp >= barterShop.StartTimeStamp &&
					curTimestamp < barterShop.EndTimeStamp)
				{
					return barterShop;
				}
			}

			return null;
		}

		public List<BarterShop> GetAllShopsOfType(BarterShopType type)
		{
			List<BarterShop> barterShops = new List<BarterShop>();
			
			foreach (KeyValuePair<long, BarterShop> pair in DictObjects.Each())
			{
				BarterShop barterShop = pair.Value;
				if (barterShop.Type == type)
				{
					barterShops.Add(barterShop);
				}
			}

			return barterShops;
		}

		public IList<BarterShop> GetAllShops()
		{
			return new List<BarterShop>(Objects);
		}

		/// <summary>
		/// A new list is built on each call, so callers may change it freely.
		/// </summary>
		public IList<BarterShop> GetAllActiveShops()
		{
			IList<BarterShop> barterShops = new List<BarterShop>();
			double timestamp = Timer.Timestamp();

			foreach (KeyValuePair<long, BarterShop> pair in DictObjects.Each())
			{
				BarterShop barterShop = pair.Value;
				if (timestamp >= barterShop.StartTimeStamp && timestamp < barterShop.EndTimeStamp)
				{
					barterShops.Add(barterShop);
				}
			}

			return barterShops;
		}

		public BarterShopType GetBarterType(uint currencyTpl)
		{
			// The currency template is checked against configured IDs in the order daily task,
			// honor, journey; Event is never returned here, and any other template gives Unknown.
			if (currencyTpl == GameMaster.World.Config.ItemDailyTaskCurrencyTplId)
			{
				return BarterShopType.DailyTask;
			}
			
			if (currencyTpl == GameMaster.World.Config.ItemHonorCurrencyTplId)
			{
				return BarterShopType.PVP;
			}
			
			if (currencyTpl == GameMaster.World.Config.ItemJourneyCurrencyTplId)
			{
				return BarterShopType.Journey;
			}
			
			return BarterShopType.Unknown;
		}
		
		public bool IsActive(BarterShopType type)
		{
			// Both false outcomes show the closed-shop alert themselves.
			List<BarterShop> barterShops = GetAllShopsOfType(type);
			if (barterShops == null || barterShops.Count == 0)
			{
				AlertManager.Instance.ShowAlert(LexiconTags.I_BARTERSHOP_BARTER_SHOP_IS_CLOSED);
				return false;
			}
			
			double timestamp = Timer.Timestamp();
			
			// One open shop of the type is enough.
			for (int i = 0; i < barterShops.Count; i++)
			{
				if (timestamp >= barterShops[i].StartTimeStamp && timestamp < barterShops[i].EndTimeStamp)
				{
					return true;
				}
			}
			
			AlertManager.Instance.ShowAlert(LexiconTags.I_BARTERSHOP_BARTER_SHOP_IS_CLOSED);
			return false;
		}

		public static TimerType GetTimerType(BarterShopType type)
		{
			TimerType timerType = TimerType.None;
			// TryGetValue leaves None on a miss; the warning is logged and None returned.
			if(TimerTypes.TryGetValue(type, out timerType))
			{
				return timerType;
			}

			Log.Message(MessageType.Warning, "Can't get TimerType for barter shop of type: ", type);
			return TimerType.None;
		}

		public static QmarkType GetQmarkType(BarterShopType type)
		{
			QmarkType qmarkType = QmarkType.Unknown;
			if(QmarkTypes.TryGetValue(type, out qmarkType))
			{
				return qmarkType;
			}
			
			Log.Message(MessageType.Warning, "Can't get TimerType for barter shop of type: ", type);
			return QmarkType.Unknown;
		}
		
		public int GetBarterCurrency(BarterShopType type)
		{
			BarterShop barterShop = GetShop(type);
			if (barterShop == null || barterShop.Currency == null)
			{
				return 0;
			}
			// Counts only the hero's item matching the open shop's currency template; no open shop
			// or no matching item gives 0.
			GearItem gearItem = GameMaster.World.Hero.Gear.GetItemByTemplateId(barterShop.Currency.TemplateID);
			return gearItem == null ? 0 : gearItem.Amount;
		}

		public bool HasEnoughBarterCurrency(BarterShopType type, int amount)
		{
			BarterShop barterShop = GetShop(type);
			if (barterShop == null || barterShop.Currency == null)
			{
				return false;
			}
			// With no open shop of the type, the check fails before any item count is read.
			return HeroActivity.HasEnoughItems(barterShop.Currency.TemplateID, amount);
		}
		
		public uint GetCurrencyTemplateID(BarterShopType type)
		{
			BarterShop barterShop = GetShop(type);
			// 0 stands for no open shop or no currency.
			return (uint)(barterShop == null || barterShop.Currency == null ? 0 : barterShop.Currency.TemplateID);
		}
	}
}
