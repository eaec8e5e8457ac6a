/*
 * Wraps one store product's data record and derives what the store UI needs from it. Most
 * properties pass straight through to Data. Items turns the raw item data into GearItem objects
 * and caches them until the data's NewItems flag is raised. The reward getters resolve each reward
 * reference either to one of those cached items by 1-based index or to a currency item built from
 * the product's amounts. GetPrice parses and caches the price string of the matching StoreProduct,
 * and CompareTo orders products by sale type, priority and that price.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using PygmyMonkey.ColorPalette;
using UnityEngine;

namespace Questland
{
    public class PremiumStoreProduct : DataObject<PremiumStoreProductData>, IComparable
    {
        public class RewardsContainer
        {
            public GearItem MainReward;

            public List< GearItem > BoldRewards;

            public List< GearItem > OtherRewards;
        }

        public class OfferReward
        {
            public Store.RewardType RewardType;

            public int Index;
        }

        public class Verified
        {
            public Store.ProductType Type;

            public int SubID;

            public string TransactionID;
        }

        /// <summary>
        /// Snapshot of a product's sale data. Type and SubID hold the regular product the sale
        /// stands in for, taken from RegularProductType and RegularProductSubID.
        /// </summary>
        public class FlashSale
        {
            public readonly Store.ProductType Type;
            public readonly string ProductID;
            public readonly int SubID;
            public readonly int ReqLevelMin;
            public readonly int ReqLevelMax;
            public readonly int IconID;
            public readonly double StartTime;
            public readonly double EndTime;
            public readonly long ChangeToSpecialBgTime;

            public FlashSale( Store.ProductType type, string productID, int reqLevelMin, int reqLevelMax, int subID, int iconID, double startTime, double endTime, long changeToSpecialBgTime )
            {
                Type = type;
                ProductID = productID;
                ReqLevelMin = reqLevelMin;
                ReqLevelMax = reqLevelMax;
                SubID = subID;
                IconID = iconID;
                StartTime = startTime;
                EndTime = endTime;
                ChangeToSpecialBgTime = changeToSpecialBgTime;
            }
        }

        public int ID
        {
            get
            {
                return Data.ID;
            }
        }

        public int SubID
        {
            get
            {
                return Data.SubID;
            }
        }

        public int DurationSec
        {
            get
            {
                return Data.DurationSec;
            }
        }

        public int Image1
        {
            get
            {
                return Data.Image1;
            }
        }

        public int PremiumAmount
        {
            get
            {
                return Data.PremiumAmount;
            }
        }

        public int Priority
        {
            get
            {
                return Data.Priority;
            }
        }

        /// <summary>
        /// True only when the raw value is exactly 1.
        /// </summary>
        public bool ShowOnList
        {
            get
            {
                return Data.ShowOnList == 1;
            }
        }

        public int Group
        {
            get
            {
                return Data.Group;
            }
        }

        public bool Rotator
        {
            get
            {
                return Data.Rotator;
            }
        }

        public string ProductID
        {
            get
            {
                return Data.ProductID;
            }
        }

        public string Name
        {
            get
            {
                return Data.Name;
            }
        }

        public string Name1
        {
            get
            {
                return Data.Name1;
            }
        }

        public string Name2
        {
            get
            {
                return Data.Name2;
            }
        }

        public string Discount
        {
            get
            {
                return Data.Discount;
            }
        }

        public Store.ProductType Type
        {
            get
            {
                return Data.Type;
            }
        }

        public Store.SaleType SaleType
        {
            get
            {
                return Data.SaleType;
            }
        }

        /// <summary>
        /// Reads SaleData without a null check, so callers must first make sure the product has
        /// sale data, as DownloadFlashSalesGraphics does.
        /// </summary>
        public AssetBundleInfo AssetBundleInfo
        {
            get
            {
                return GameMaster.Resources.GetAssetBundleInfo(Data.SaleData.IconID);
            }
        }

        public List< GearItem > Items
        {
            get
            {
                // Rebuilds when the data marks new items or the cache is empty, so a product with
                // no items rebuilds on every read. The list returned is the cache itself and is
                // shared between callers.
                if ( Data.NewItems || _cachedItems.Count == 0 )
                {
                    _cachedItems.Clear();
                    for ( int i = 0; i < Data.Items.Count; i++ )
                    {
                        _cachedItems.Add( DataObject<ItemData>.Create< GearItem >( Data.Items[ i ] ) );
                    }

                    Data.NewItems = false;
                }

                return _cachedItems;
            }
        }

        /// <summary>
        /// Stays null until a price parses successfully; failed lookups are not cached, so they are
        /// retried on the next call.
        /// </summary>
        private float? _price;

        private object _basePremium;

        private readonly List< GearItem > _cachedItems = new List<GearItem>();

        /// <summary>
        /// Builds a new FlashSale on each call, or returns null when the product has no sale data.
        /// </summary>
        public FlashSale GetFlashSale()
        {
            if ( Data.SaleData == null )
            {
                return null;
            }

            return new FlashSale(
                Data.SaleData.RegularProductType,
                Data.SaleData.RegularProductID,
                Data.SaleData.ReqLevelMin,
                Data.SaleData.ReqLevelMax,
                Data.SaleData.RegularProductSubID,
                Data.SaleData.IconID,
                Data.SaleData.StartTime,
                Data.SaleData.EndTime,
                Data.SaleData.ChangeToSpecialBgTime
            );
        }

        /// <summary>
        /// Unknown when there is no sale data, which RemoveDiscountedProducts uses to skip the
        /// product.
        /// </summary>
        public Store.ProductType RegularProductType()
        {
            return Data.SaleData == null ? Store.ProductType.Unknown : Data.SaleData.RegularProductType;
        }

        /// <summary>
        /// Checks if there is time before end of this product special offer.
        /// </summary>
        public int GetSecondsLeft()
        {
            // A positive duration wins and counts from UpdateTimestamp; for example, timestamp
            // 1000, duration 3600 and now 2000 give 2600. Only flash sales fall back to EndTime. A
            // result of -1 means no timer, while 0 means expired.
            if (Data.DurationSec > 0)
            {
                return Mathf.Max( 0, (int)(Data.UpdateTimestamp + Data.DurationSec - Timer.Timestamp()) );
            }
            else if (SaleType == Store.SaleType.Flash && Data.SaleData != null && Data.SaleData.EndTime > 0)
            {
                return Mathf.Max( 0, (int)(Data.SaleData.EndTime - Timer.Timestamp()) );
            }

            return -1;
        }

        /// <summary>
        /// Returns time to switch to special offer background, 
        /// -1 if special bg is not set;
        /// </summary>
        /// <returns>Returns time to switch to special offer background, -1 if special bg is not set</returns>
        public long GetTimeToSpecialBg()
        {
            // Returns the stored ChangeToSpecialBgTime as is, without subtracting the current
            // time.
            if ( Data != null && SaleType == Store.SaleType.Flash && Data.SaleData != null )
            {
                return Data.SaleData.ChangeToSpecialBgTime;
            }

            return -1;
        }

        /// <summary>
        /// Returns null when no main reward is set. An Item reward uses a 1-based index, so Index 1
        /// selects Items[0]. Any other type becomes a currency item with the amount from
        /// GetAmountByRewardType.
        /// </summary>
        public GearItem GetMainReward()
        {
            if ( Data.MainReward == null )
            {
                return null;
            }

            if ( Data.MainReward.RewardType == Store.RewardType.Item )
            {
                return Items[Data.MainReward.Index - 1];
            }
            else
            {
                Store.RewardType rewardType = Data.MainReward.RewardType;
                return GearItem.CreateItemFromRewardType( rewardType, GetAmountByRewardType( rewardType ) );
            }
        }

        /// <summary>
        /// Resolves each bold reward the same way as GetMainReward and keeps their order.
        /// </summary>
        public List< GearItem > GetBoldRewards()
        {
            List< GearItem > boldRewards = new List<GearItem>();

            for ( int i = 0; i < Data.BoldRewards.Count; i++ )
            {
                if ( Data.BoldRewards[i].RewardType == Store.RewardType.Item )
                {
                    boldRewards.Add( Items[Data.BoldRewards[i].Index - 1] );
                }
                else
                {
                    Store.RewardType rewardType = Data.BoldRewards[i].RewardType;
                    boldRewards.Add( GearItem.CreateItemFromRewardType( rewardType, GetAmountByRewardType( rewardType ) ) );
                }
            }

            return boldRewards;
        }

        public List<GearItem> GetRewards()
        {
            // Copies Items first so that the removals below do not touch the shared cache.
            List<GearItem> otherRewards = new List<GearItem>( Items );
            //Remove bold rewards indices
            List<GearItem> boldRewards = GetBoldRewards();
            GearItem mainReward = GetMainReward();
            
            for (int i = boldRewards.Count - 1; i >= 0; i--)
            {
                // Contains and Remove use GearItem's equality; item rewards come from the same
                // Items cache, so they match entries in the copy. Currency rewards are built fresh
                // and are not among Items.
                if (otherRewards.Contains(boldRewards[i]))
                {
                    otherRewards.Remove(boldRewards[i]);
                }
            }

            if (mainReward != null && otherRewards.Contains(mainReward))
            {
                otherRewards.Remove(mainReward);
            }
            
            return otherRewards;
        }

        /// <summary>
        /// Item and any unlisted reward type give 0.
        /// </summary>
        private int GetAmountByRewardType(Store.RewardType type)
        {
            switch ( type )
            {
                case Store.RewardType.Gold:
                    return Data.GoldAmount;

                case Store.RewardType.Premium:
                    return Data.PremiumAmount;

                case Store.RewardType.Energy:
                    return Data.EnergyAmount;
            }

            return 0;
        }

        public float GetPrice()
        {
            if (_price.HasValue)
            {
                return _price.Value;
            }

            StoreProduct storeProduct = GameMaster.Store.GetProduct( Type );

            if ( storeProduct == null )
            {
                // Returns 0 without caching, so a later call can still find the product.
                Log.Message( MessageType.Info, "Can't get product price with type: " + Type );
                return 0.0f;
            }

            float price;
            // Invariant culture makes "4.99" parse the same on any device locale; "4,99" does not
            // parse, and the method then returns 0.
            if ( float.TryParse( storeProduct.Price, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out price ) )
            {
                _price = price;
                return _price.Value;
            }
            else
            {
                Log.Message( MessageType.Warning, "Can't parse price value from product: " + Type );
                return 0.0f;
            }
        }

        public string GetDiscountText()
        {
            // Passes Discount through unchanged; a null discount formats as an empty string.
            return string.Format( "{0}", Discount );
        }

        public string GetRibbonText()
        {
            GearItem reward = GetMainReward();
            // A set Name2 always wins, and it is also returned when there is no main reward.
            if ( reward == null || !string.IsNullOrEmpty(Name2) )
            {
                return Name2;
            }

            Color color = ColorPaletteData.Singleton.fromName( "Item_Quality#2" ).colorInfoList[ reward.GetQualityColorIndex() ].color;
            // Converts the palette colour to six hex digits; for example, r=1, g=0.5, b=0 gives
            // FF7F00.
            string colorString = string.Format( "{0:X2}{1:X2}{2:X2}", (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255) );
            // Legendary rewards use a fixed colour string instead of the palette colour.
            colorString = reward.Quality == GearItem.ItemQuality.Legendary ? "FFD800FF" : colorString;

            // The first line is the quality name in that colour; the second is the upper-cased
            // item name at 120% size.
            return string.Format( "<color=#{0}>{1}</color>\n<size=120%>{2}</size>", colorString, Lexicon.GetItemQuality( reward.Quality ), reward.Name.ToUpper() );
        }

        /// <summary>
        /// When either product is Normal, cheaper products sort first. Otherwise products with
        /// priority 0 come before prioritised ones, lower priorities come first, and ties put the
        /// higher price first. Price differences are truncated to int, so 4.99 against 4.49
        /// compares as equal. A non-product argument compares as equal.
        /// </summary>
        public int CompareTo( object obj )
        {
            if ( !(obj is PremiumStoreProduct) )
            {
                return 0;
            }

            PremiumStoreProduct storeProduct = (PremiumStoreProduct)obj;
            // This check comes first, so a Normal product against a prioritised Flash product is
            // compared by price alone.
            if ( SaleType == Store.SaleType.Normal || storeProduct.SaleType == Store.SaleType.Normal )
            {
                return (int)(this.GetPrice() - storeProduct.GetPrice());
            }

            if ( Priority == 0 && storeProduct.Priority == 0 )
            {
                // Both unprioritised: for example, 9.99 against 4.99 gives (int)(4.99 - 9.99) =
                // -5, so the pricier one sorts first.
                return (int)(storeProduct.GetPrice() - this.GetPrice());
            }
            else
            {
                if ( Priority == 0 && storeProduct.Priority != 0 )
                {
                    return -1;
                }

                if ( Priority != 0 && storeProduct.Priority == 0 )
                {
                    return 1;
                }

                int priority = this.Priority - storeProduct.Priority;
                // Priorities 2 and 5 give -3, so priority 2 comes first; only equal priorities
                // fall back to price.
                priority = priority != 0 ? priority : (int)(storeProduct.GetPrice() - this.GetPrice());

                return priority;
            }
        }
    }
}
