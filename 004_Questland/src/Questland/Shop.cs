/*
 * Models a shop built from server data and, when the threshold flag is on, per-item tiered
 * pricing. ItemInfo combines an item's time window, a list of cumulative thresholds and the hero's
 * purchase count for that slot. From these it works out which tier applies, the uses and limit
 * within that tier, and the price. Shop builds the ItemInfo list lazily and reuses it until the
 * data sets CacheItemInfos again. Its Items, lookup and buy methods switch between the ItemInfo
 * path and a direct read of the raw item list, depending on that flag.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
    public class Shop : DataObject<ShopData>
    {
        /// <summary>
        /// Thresholds are read as cumulative: each Limit is the total use count at which that tier
        /// ends, so per-tier figures are differences between neighbouring Limits.
        /// </summary>
        public class ItemInfo
        {
            public GearItem             Item;
            public double               StartTimeStamp;
            public double               EndTimeStamp;
            public List<ShopData.Threshold> Thresholds = new List<ShopData.Threshold>();

            /// <summary>
            /// Uses counted inside the current tier. Example: with Limits 5 and 10 and 7 total
            /// uses, the current tier is the second and the previous one is the first, so Uses is 7
            /// - 5 = 2.
            /// </summary>
            public int Uses
            {
                get
                {
                    var uses = GetUsesFromComponent();

                    var currentThreshold = GetCurrentThreshold();
                    if (currentThreshold != null)
                    {
                        var last = GetLastThreshold();
                        return last == null ? uses : uses - last.Limit;
                    }

                    return uses;
                }
            }

            /// <summary>
            /// Size of the current tier, so 5 in the Limits 5 and 10 example. It is 0 when no tier
            /// applies, and AreLimitsReached treats 0 as no limit.
            /// </summary>
            public int Limit
            {
                get
                {
                    var currentThreshold = GetCurrentThreshold();

                    if (currentThreshold != null)
                    {
                        var last = GetLastThreshold();
                        return last == null ? currentThreshold.Limit : currentThreshold.Limit - last.Limit;
                    }

                    return 0;
                }
            }

            /// <summary>
            /// Falls back to the item's premium shop price when no tier applies.
            /// </summary>
            public int Price
            {
                get
                {
                    var currentThreshold = GetCurrentThreshold();
                    return currentThreshold != null ? currentThreshold.Price : Item.ShopBuyPrice.Premium;
                }
            }

            /// <summary>
            /// Returns the first tier whose Limit is above the use count. Once any use exists,
            /// reaching the final tier returns it even when uses already equal or pass its Limit,
            /// which then makes AreLimitsReached true. With zero uses and Limits 5 and 10, the
            /// first tier is chosen. An empty list gives null.
            /// </summary>
            public ShopData.Threshold GetCurrentThreshold()
            {
                var uses = GetUsesFromComponent();

                for (int i = 0; i < Thresholds.Count; i++)
                {
                    var t = Thresholds[i];

                    if (uses > 0 && i == Thresholds.Count - 1)
                    {
                        return t;
                    }

                    if (uses < t.Limit)
                    {
                        return t;
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns the tier before the current one, or null when the current tier is the first
            /// or none applies. It recomputes the current tier, so each call reads the use count
            /// again.
            /// </summary>
            ShopData.Threshold GetLastThreshold()
            {
                var currentThreshold = GetCurrentThreshold();

                if (currentThreshold != null)
                {
                    var index = Thresholds.IndexOf(currentThreshold);
                    return index == 0 ? null : Thresholds[index - 1];
                }

                return null;
            }

            /// <summary>
            /// The difference is clamped at 0 and truncated toward zero, so 0.9 seconds left reads
            /// as 0.
            /// </summary>
            public int GetSecondsLeft()
            {
                return (int)Math.Max(0.0, EndTimeStamp - Timer.Timestamp());
            }

            public int GetSecondsToStart()
            {
                return (int)Math.Max(0.0, StartTimeStamp - Timer.Timestamp());
            }

            public bool CanBeBought()
            {
                return AreTimesOk() && !AreLimitsReached();
            }

            /// <summary>
            /// A start or end timestamp of 0 or below leaves that side of the window open. Because
            /// GetSecondsLeft truncates, an item with under one second left already counts as
            /// ended.
            /// </summary>
            public bool AreTimesOk()
            {
                return (StartTimeStamp <= 0.0 || GetSecondsToStart() <= 0) && (EndTimeStamp <= 0.0 || GetSecondsLeft() > 0);
            }

            public bool AreLimitsReached()
            {
                return Limit > 0 && Uses >= Limit;
            }

            /// <summary>
            /// With an empty threshold list this returns Limit, which is 0 in that case. Otherwise
            /// it returns the final threshold's cumulative Limit.
            /// </summary>
            public int TotalAmountLimit()
            {
                if (Thresholds == null || Thresholds.Count == 0)
                {
                    return Limit;
                }

                var t = (Thresholds == null || Thresholds.Count == 0) ? null : Thresholds[Thresholds.Count - 1];

                return t != null ? t.Limit : 0;
            }

            public int TotalUses()
            {
                return GetUsesFromComponent();
            }

            /// <summary>
            /// Finds the hero's premium shop usage entry whose SlotID equals the item's Owner.
            /// Returns 0 when Di gives no component, its list is null, or no entry matches.
            /// </summary>
            private int GetUsesFromComponent()
            {
                var list = Di.Resolve<HeroPremiumShopComponents>()?.GetAll();
                if (list == null)
                {
                    return 0;
                }

                for (var j = 0; j < list.Count; j++)
                {
                    if (list[j].SlotID == Item.Owner)
                    {
                        return list[j].Uses;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Filled only when Data.CacheItemInfos is set. The same list instance is cleared and
        /// refilled each time, so holders of it see a rebuild in place.
        /// </summary>
        private readonly List<ItemInfo> _cachedItemInfos = new List<ItemInfo>();
        
        public int ReloadsIn
        {
            get { return Data.ReloadTime; }
        }

        public ShopType Type
        {
            get { return Data.Type; }
        }

        public double ReloadTimestamp
        {
            get { return Data.UpdateTimestamp + ReloadsIn; }
        }

        /// <summary>
        /// Null whenever the threshold flag is off, so callers on this path depend on the flag.
        /// Entries pair Data.Items[i] with Data.ItemInfos[i] by index, and items past the end of
        /// ItemInfos are skipped.
        /// </summary>
        public List<ItemInfo> ItemInfos
        {
            get
            {
                if (!GameMaster.Flags.UseNewPremiumShopThresholds)
                {
                    return null;
                }

                if (Data.CacheItemInfos)
                {
                    _cachedItemInfos.Clear();

                    for (int i = 0; i < Data.Items.Count; i++)
                    {
                        if (i >= Data.ItemInfos.Count)
                        {
                            continue;
                        }

                        var itemInfo = new ItemInfo();
                        itemInfo.Item = DataObject<ItemData>.Create<GearItem>(Data.Items[i]);
                        itemInfo.StartTimeStamp = Data.ItemInfos[i].StartTimeStamp;
                        itemInfo.EndTimeStamp = Data.ItemInfos[i].EndTimeStamp;
                        itemInfo.Thresholds = Data.ItemInfos[i].Thresholds;

                        _cachedItemInfos.Add(itemInfo);
                    }

                    // Clearing the flag makes later reads return the built list until the data
                    // sets the flag again.
                    Data.CacheItemInfos = false;
                }

                return _cachedItemInfos;
            }
        }

        /// <summary>
        /// For the premium shop with the flag on, returns the ItemInfo items whose time window is
        /// open, in data order. Otherwise returns the items with a positive TemplateID, created
        /// anew on every call and sorted by Owner.
        /// </summary>
        public List<GearItem> Items
        {
            get
            {
                if (Type == ShopType.Premium && GameMaster.Flags.UseNewPremiumShopThresholds)
                {
                    var list = new List<GearItem>();
                    for (int i = 0; i < ItemInfos.Count; i++)
                    {
                        var itemInfo = ItemInfos[i];
                        var item = itemInfo.Item;
                        if (item != null && itemInfo.AreTimesOk())
                        {
                            list.Add(item);
                        }
                    }

                    return list;
                }
                else
                {
                    var list = new List<GearItem>();
                    for (int i = 0; i < Data.Items.Count; ++i)
                    {
                        if (Data.Items[i].TemplateID > 0)
                        {
                            list.Add(DataObject<ItemData>.Create<GearItem>(Data.Items[i]));
                        }
                    }

                    list.Sort((item1, item2) => { return item1.Owner.CompareTo(item2.Owner); });

                    return list;
                }
            }
        }

        /// <summary>
        /// Goes through Items, so on the premium path an item outside its time window is not found.
        /// </summary>
        public GearItem GetItemAtSlot(int slot)
        {
            var items = Items;
            if (items == null)
            {
                return null;
            }

            for (int i = 0, count = items.Count; i < count; ++i)
            {
                if (items[i].Owner == slot)
                {
                    return items[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Checks only the flag and not the shop type, so with the flag on it searches ItemInfos
        /// for any shop. That path also requires an open time window.
        /// </summary>
        public GearItem GetItemByTemplateID(long id)
        {
            if (GameMaster.Flags.UseNewPremiumShopThresholds)
            {
                for (int i = 0; i < ItemInfos.Count; i++)
                {
                    var itemInfo = ItemInfos[i];
                    var item = itemInfo.Item;
                    if (item != null && item.TemplateID == id && itemInfo.AreTimesOk())
                    {
                        return itemInfo.Item;
                    }
                }

                return null;
            }
            else
            {
                for (int i = 0; i < Data.Items.Count; ++i)
                {
                    if (Data.Items[i].TemplateID == id)
                    {
                        return DataObject<ItemData>.Create<GearItem>(Data.Items[i]);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the first ItemInfo whose item has this TemplateID, whatever its time window.
        /// Returns null when the flag is off.
        /// </summary>
        public ItemInfo GetItemInfo(long templateID)
        {
            if (!GameMaster.Flags.UseNewPremiumShopThresholds)
            {
                return null;
            }

            for (int i = 0; i < ItemInfos.Count; i++)
            {
                if (ItemInfos[i].Item != null && ItemInfos[i].Item.TemplateID == templateID)
                {
                    return ItemInfos[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the first raw entry whose Owner matches the bought item's slot. It leaves
        /// CacheItemInfos unchanged, so an ItemInfo list already built keeps its entries.
        /// </summary>
        public void ItemBought(GearItem item)
        {
            for (int i = 0; i < Data.Items.Count; ++i)
            {
                if (Data.Items[i].Owner == item.Owner)
                {
                    Data.Items.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Sums basic and premium buy prices over Items. An item is counted only when the raw entry
        /// at the same index has Owner above 0.
        /// </summary>
        public Currency GetTotalPrice()
        {
            int basic   = 0;
            int premium = 0;

            List<GearItem> items = Items;
            if (items == null)
            {
                return new Currency(0, 0);
            }

            for (int i = 0, count = items.Count; i < count; ++i)
            {
                if (Data.Items[i].Owner > 0)
                {
                    basic += items[i].ShopBuyPrice.Basic;
                    premium += items[i].ShopBuyPrice.Premium;
                }
            }

            return new Currency(basic, premium);
        }

        /// <summary>
        /// Checks inventory room, then money, spends the total, and only then sends the buy-all
        /// request; onFinish runs from the request callback. The inventory check runs only when
        /// Items is nonempty. A false return means nothing was spent or sent.
        /// </summary>
        public bool BuyAllItems(Action onFinish)
        {
            Currency price = GetTotalPrice();

            List<GearItem> items = Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
                {
                    return false;
                }
            }

            if (!HeroActivity.HasEnoughMoney(price, null, null, "itemshop"))
            {
                return false;
            }

            // Money is deducted locally before the request is sent, not in its response handler.
            GameMaster.Hero.Stats.SpendMoney(price);

            GameMaster.Network.SendRequest(new ShopsNormalShopBuyAllRequest(),
                (Action<ShopsNormalShopBuyAllRequest>)((ShopsNormalShopBuyAllRequest request) => {
                    onFinish?.Invoke();
                }));

            return true;
        }
    }
}
