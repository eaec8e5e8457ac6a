/*
 * Wraps one shop chest record and turns it into prices, kind, texts, graphics and a cached item
 * list, and decides how opening it is paid for. SpendCorrectCurrency tries a key first, then a
 * free opening, and only then charges Price. The key and free checks use GetTimerType and
 * GetKeyEffect, which give bronze, silver and golden chests a cooldown timer and a key effect, and
 * give every other kind none. Graphic IDs of zero or less mean no graphic.
 */
using Tornelia.Stone;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;

namespace Questland
{
	public class Chest : DataObject<ChestData>
	{
		/// <summary>
		/// Items refills this same list in place, so a list a caller already holds changes too when
		/// the chest's data marks new items.
		/// </summary>
		private readonly List<GearItem> _items = new List<GearItem>();

		public uint ID => Data.Id;

		public string Name => Data.Name;

		public Currency Price => new Currency(Data.PriceBasic, Data.PricePremium);
		/// <summary>
		/// The ten-draw price carries only a premium amount; its basic part is always 0.
		/// </summary>
		public Currency Pricex10 => new Currency(0, Data.PricePremiumX10);

		public ChestKind Kind => Data.Kind;
		public bool Active => Data.Active;

		/// <summary>
		/// A sub-event's chest of the event kind shows in the event group; any other known kind
		/// is a limited-time offer and shows in the limited group.
		/// </summary>
		public bool IsInEventGroup => Kind == ChestKind.ChestEvent;
		public bool IsInLimitedGroup => Kind != ChestKind.ChestEvent && Kind != ChestKind.Unknown;

		public string Text1 => Data.Text1;
		public string Text2 => Data.Text2;

		public long GiftBoxId => Data.GiftboxId;
		public DropRatesData DropRates => Data.DropRates;

		public List<GearItem> Items
		{
			get
			{
				// When Data.Items is empty the cache stays empty and is rebuilt on every read.
				// Otherwise clearing NewItems lets later reads reuse the cache.
				if (Data.NewItems || _items.Count == 0)
				{
					_items.Clear();
					for (var i = 0; i < Data.Items.Count; i++)
					{
						_items.Add(DataObject<ItemData>.Create<GearItem>(Data.Items[i]));
					}
				}

				Data.NewItems = false;
				return _items;
			}
		}

		public bool IsLegendaryDraw()
		{
			// With a configured frequency of 10 and 9 golden chests counted, 10 - 9 = 1 gives
			// true; with 8 counted the difference is 2 and the result is false.
			return Kind == ChestKind.ChestGolden && GameMaster.World.Config.ChestLegendaryDrawfrequency - GameMaster.Hero.Data.OpenedGoldChestsLegendary == 1;
		}

		/// <summary>
		/// Universal chests are free while the hero holds the item with GiftBoxId; kinds other than
		/// universal, bronze, silver and golden are never free.
		/// </summary>
		public bool IsForFree()
		{
			switch (Kind)
			{
				case ChestKind.ChestUniversal:
					{
						var giftboxItem = GameMaster.World.Items.GetItem(GiftBoxId);
						return giftboxItem != null;
					}
				case ChestKind.ChestBronze:
					{
						return IsChestFree(GearItem.ItemEffect.BronzeChestKey, Questland.TimerType.ChestBronze);
					}
				case ChestKind.ChestSilver:
					{
						return IsChestFree(GearItem.ItemEffect.SilverChestKey, Questland.TimerType.ChestSilver);
					}
				case ChestKind.ChestGolden:
					{
						return IsChestFree(GearItem.ItemEffect.GoldenChestKey, Questland.TimerType.ChestGold);
					}
				default:
					return false;
			}
		}

		/// <summary>
		/// Free when the cooldown timer is absent or has run out; otherwise free when the
		/// World.Items amount of the key template is above zero.
		/// </summary>
		private bool IsChestFree(GearItem.ItemEffect key, TimerType timer)
		{
			if (timer != Questland.TimerType.None)
			{
				if (!Timer.HasTimer(timer) || Timer.GetSecondsLeft(timer) <= 0)
					return true;
			}
			
			var KeyItemId = GameMaster.World.ItemTemplates.GetTemplate(key);
			var itemAmount = GameMaster.World.Items.ItemAmount(KeyItemId);

			if (itemAmount > 0)
				return true;

			return false;
		}

		/// <summary>
		/// A key is used only while the cooldown is still running, so an elapsed timer makes the
		/// opening free instead of costing a key; TimerType.None skips that check.
		/// </summary>
		private bool IsForKeyNow(GearItem.ItemEffect key, TimerType timer)
		{
			if (timer != Questland.TimerType.None)
			{
				if (!Timer.HasTimer(timer) || Timer.GetSecondsLeft(timer) <= 0)
					return false;
			}

			var keysAmount = GameMaster.Hero.Gear.GetUsableItemCount(key);

			if (keysAmount <= 0)
				return false;

			return true;
		}

		public bool IsForKey()
		{
			var key = GetKeyEffect();
			var timer = GetTimerType();
			return IsForKeyNow(key, timer);
		}

		/// <summary>
		/// The key check must come first: IsForFree also returns true when keys are owned, and
		/// checked first it would let a keyed opening through with nothing spent.
		/// </summary>
		public void SpendCorrectCurrency()
		{
			if (IsForKey())
			{
				SpendKey();
				return;
			}

			if (IsForFree())
			{
				return;
			}

			SpendCurrency();
		}

		public void SpendCurrencyForX10()
		{
			GameMaster.Hero.Stats.SpendMoney(Pricex10);
		}

		private void SpendCurrency()
		{
			GameMaster.Hero.Stats.SpendMoney(Price);
		}

		private void SpendKey()
		{
			var key = GetKeyEffect();
			GameMaster.Hero.Gear.SpendUsableItemFromInventory(1, 0, key);
		}

		private TimerType GetTimerType()
		{
			switch (Kind)
			{
				case ChestKind.ChestBronze:
					return TimerType.ChestBronze;
				case ChestKind.ChestSilver:
					return TimerType.ChestSilver;
				case ChestKind.ChestGolden:
					return TimerType.ChestGold;
				default:
					return TimerType.None;
			}
		}

		public GearItem.ItemEffect GetKeyEffect()
		{
			switch (Kind)
			{
				case ChestKind.ChestBronze:
					return GearItem.ItemEffect.BronzeChestKey;
				case ChestKind.ChestSilver:
					return GearItem.ItemEffect.SilverChestKey;
				case ChestKind.ChestGolden:
					return GearItem.ItemEffect.GoldenChestKey;
				default:
					return GearItem.ItemEffect.Unknown;
			}
		}
		/// <summary>
		/// Returns null with a warning both when there is no graphic ID and when no bundle info
		/// exists for it.
		/// </summary>
		public AssetBundleInfo JumpingChestBundleInfo
		{
			get
			{
				if (Data.JumpingChestGraphicId <= 0)
				{
					GLog.Warning("Data.JumpingChestGraphicId is <= 0, returning null AssetBundleInfo");
					return null;
				}
				else
				{
					var info = GameMaster.Resources.GetAssetBundleInfo(Data.JumpingChestGraphicId);
					if (info == null)
					{
						GLog.Warning("Could not find asset bundle info for ID: " + Data.JumpingChestGraphicId);
					}
					return info;
				}
			}
		}

		public AssetBundleInfo LegendaryRoll
		{
			get
			{
				if (Data.LegendaryRollGraphicId > 0)
				{
					return GameMaster.Resources.GetAssetBundleInfo(Data.LegendaryRollGraphicId);
				}
				else
				{
					return null;
				}
			}
		}

		public AssetBundleInfo ChestRollBundleInfo
		{
			get
			{
				if (Data.ChestRollGraphicId > 0)
				{
					return GameMaster.Resources.GetAssetBundleInfo(Data.ChestRollGraphicId);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Needs both the roll and the jumping graphic; the legendary roll graphic is not required.
		/// </summary>
		public bool IsAbleToBeAnimated()
		{
			return Data.ChestRollGraphicId > 0 && Data.JumpingChestGraphicId > 0;
		}
	}
}
