/*
 * Holds the store products received from data, and DataKey supplies each product's ID as its key.
 * AreSame, Create and DataKey are the overrides that define how products match, are built and are
 * keyed. Each query copies the stored products into a list before scanning and filters on
 * availability and sale type. Several queries then sort with PremiumStoreProduct.CompareTo and
 * pass the result through RemoveDiscountedProducts. That step drops any regular product named by
 * another product's sale data. Flash sales are split into rotator and non-rotator lists, both
 * built by one internal filter.
 */
using System.Collections.Generic;

using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;

using UnityEngine;

namespace Questland
{
    /// <summary>
    /// This part was created for storing received store data. It keeps all available products.
    /// Also, provides API to work with them.
    /// </summary>
    public class PremiumStore : DictionaryMultiDataContainer<PremiumStoreProduct, PremiumStoreProductData>
    {
        /// <summary>
        /// Products match only when type, sub ID and ID are all equal.
        /// </summary>
        protected override bool AreSame( PremiumStoreProductData a, PremiumStoreProductData b )
        {
            return a.Type == b.Type && a.SubID == b.SubID && a.ID == b.ID;
        }

        protected override PremiumStoreProduct Create( PremiumStoreProductData data )
        {
            return DataObject<PremiumStoreProductData>.Create< PremiumStoreProduct >( data );
        }

        private const int MAX_SPECIAL_OFFER_DURATION = 3600; // 1h

        /// <summary>
        /// Returns null when no product has this ID; unlike the other lookups, this one does not
        /// check availability.
        /// </summary>
        public PremiumStoreProduct GetProductWithID(int id)
        {
            PremiumStoreProduct storeProduct;
            DictObjects.TryGetValue( id, out storeProduct );

            return storeProduct;
        }

        /// <summary>
        /// Returns the first available product with this type, whatever its sub ID, or null.
        /// </summary>
        public PremiumStoreProduct GetProduct( Store.ProductType type )
        {
            // "First" follows the dictionary's enumeration order, so with several available
            // products of one type the result is not tied to sub ID or priority.
            foreach ( PremiumStoreProduct product in new List<PremiumStoreProduct>( DictObjects.Values ) )
            {
                if ( product.Data.IsAvailable && product.Type == type )
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as the single-argument overload, but a product must also match the sub ID;
        /// unavailable products are skipped before comparing.
        /// </summary>
        public PremiumStoreProduct GetProduct( Store.ProductType type, int subID )
        {
            List< PremiumStoreProduct > products = new List<PremiumStoreProduct>( DictObjects.Values );
            for ( int i = 0; i < products.Count; i++ )
            {
                PremiumStoreProduct product = products[ i ];

                if ( !product.Data.IsAvailable )
                {
                    continue;
                }

                if ( product.Type == type && product.SubID == subID )
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// Result is unsorted; it is available products minus regular products replaced by a sale.
        /// </summary>
        public List<PremiumStoreProduct> GetAllProducts()
        {
            List<PremiumStoreProduct> premiumStoreProducts = new List<PremiumStoreProduct>();
            List<PremiumStoreProduct> productsData = new List<PremiumStoreProduct>( DictObjects.Values );
            for ( int i = 0; i < productsData.Count; i++ )
            {
                if ( productsData[ i ].Data.IsAvailable )
                {
                    premiumStoreProducts.Add( productsData[ i ] );
                }
            }

            return RemoveDiscountedProducts( premiumStoreProducts );
        }

        /// <summary>
        /// Keeps a product only if it is a flash sale, has a known type and has sale data. It must
        /// also be available with time remaining. The result is ordered by CompareTo.
        /// </summary>
        private List< PremiumStoreProduct > GetFlashSalesInternal()
        {
            List< PremiumStoreProduct > flashSales = new List< PremiumStoreProduct >();
            List< PremiumStoreProduct > productsData = new List< PremiumStoreProduct >( DictObjects.Values );
            for ( int i = 0; i < productsData.Count; i++ )
            {
                PremiumStoreProduct product = productsData[ i ];

                if ( product.SaleType != Store.SaleType.Flash )
                {
                    continue;
                }

                if ( product.Type == Store.ProductType.Unknown )
                {
                    continue;
                }

                PremiumStoreProduct.FlashSale saleData = product.GetFlashSale();
                if ( saleData == null )
                {
                    continue;
                }

                // GetSecondsLeft returns -1 when a product has neither a duration nor an end time,
                // so flash sales without a timer are excluded along with expired ones.
                if ( !product.Data.IsAvailable || product.GetSecondsLeft() <= 0 )
                {
                    continue;
                }

                flashSales.Add( product );
            }

            flashSales.InsertionSort( ( product, storeProduct ) => product.CompareTo( storeProduct ) );

            return flashSales;
        }

        /// <summary>
        /// Each call reruns the full filter, so the list reflects the current time and
        /// availability; rotator sales are left out here and returned by GetRotatorSales.
        /// </summary>
        public List< PremiumStoreProduct > GetFlashSales()
        {
            List< PremiumStoreProduct > flashSales = GetFlashSalesInternal();
            List< PremiumStoreProduct > currentFlashSales = new List< PremiumStoreProduct >();

            foreach ( PremiumStoreProduct flashSale in flashSales )
            {
                if ( flashSale.Rotator )
                {
                    continue;
                }
                currentFlashSales.Add( flashSale );
            }

            return currentFlashSales;
        }

        public List<PremiumStoreProduct> GetRotatorSales()
        {
            List<PremiumStoreProduct> flashSales = GetFlashSalesInternal();
            List<PremiumStoreProduct> currentRotatorSales = new List<PremiumStoreProduct>();

            foreach ( PremiumStoreProduct flashSale in flashSales )
            {
                if ( !flashSale.Rotator )
                {
                    continue;
                }
                currentRotatorSales.Add( flashSale );
            }

            return currentRotatorSales;
        }

        /// <summary>
        /// Unlike flash sales, special offers are not filtered on remaining time.
        /// </summary>
        public List< PremiumStoreProduct > GetSpecialOffers()
        {
            List< PremiumStoreProduct > specialOffers = new List< PremiumStoreProduct >();
            List< PremiumStoreProduct > productsData = new List< PremiumStoreProduct >( DictObjects.Values );
            for ( int i = 0; i < productsData.Count; i++ )
            {
                if ( !productsData[ i ].Data.IsAvailable )
                {
                    continue;
                }

                if ( productsData[ i ].SaleType != Store.SaleType.Special )
                {
                    continue;
                }

                if ( productsData[ i ].Type == Store.ProductType.Unknown )
                {
                    continue;
                }

                specialOffers.Add( productsData[ i ] );
            }

            // Sorting happens before discounted products are removed, and removal keeps the sorted
            // order of the rest.
            specialOffers.InsertionSort( ( product, storeProduct ) => product.CompareTo( storeProduct ) );

            return RemoveDiscountedProducts( specialOffers );
        }

        /// <summary>
        /// Covers non-rotator flash sales only, because it works from GetFlashSales.
        /// </summary>
        public void DownloadFlashSalesGraphics()
        {
            List< PremiumStoreProduct > flashSales = GetFlashSales();

            for ( int i = 0; i < flashSales.Count; ++i )
            {
                PremiumStoreProduct flashSale = flashSales[ i ];

                // An icon ID of 0 or less means there is no graphic to fetch; the product ID is
                // logged instead.
                if ( flashSale == null || flashSale.Data.SaleData == null || flashSale.Data.SaleData.IconID <= 0 )
                {
                    Log.Message( MessageType.Info, "no graphics for special offer: ", flashSale != null ? flashSale.Data.ID.ToString() : "null" );
                    continue;
                }

                AssetBundleInfo bundle = flashSale.AssetBundleInfo;

                // Skips bundles already cached or with a graphics ID of 0 or less; the callback
                // only calls onFinished, so the request just fills the cache.
                if ( ( bundle != null ) && !GameMaster.Resources.HasCachedAssetBundle( bundle ) && ( bundle.GraphicsId > 0 ) )
                {
                    GameMaster.Resources.GetAssetBundle( bundle, (info, onFinished) => onFinished(), null );
                }
            }
        }

        /// <summary>
        /// After this, every query except GetProductWithID returns empty or null until data sets
        /// IsAvailable again.
        /// </summary>
        public void MakeAllUnavailable()
        {
            List<PremiumStoreProduct> premiumStoreProducts = new List<PremiumStoreProduct>( DictObjects.Values );
            for ( int i = 0; i < premiumStoreProducts.Count; ++i )
            {
                premiumStoreProducts[i].Data.IsAvailable = false;
            }
        }

        /// <summary>
        /// Scans every stored product, available or not. Each product with sale data removes from
        /// the list any product matching its regular type and regular sub ID. For example, a sale
        /// naming MidPack with sub ID 2 removes the MidPack sub ID 2 entry. The passed list is
        /// changed in place and returned.
        /// </summary>
        private List< PremiumStoreProduct > RemoveDiscountedProducts( List< PremiumStoreProduct > products )
        {
            List<PremiumStoreProduct> productsList = new List<PremiumStoreProduct>( DictObjects.Values );
            for ( int i = 0; i < productsList.Count; i++)
            {
                Store.ProductType regularType = productsList[i].RegularProductType();
                if ( regularType != Store.ProductType.Unknown )
                {
                    products.RemoveAll( ( product ) => product.Type == regularType && product.SubID == productsList[ i ].GetFlashSale().SubID );
                }
            }

            return products;
        }

        /// <summary>
        /// Products are keyed by ID alone, so sub ID and type do not affect the key.
        /// </summary>
        protected override long DataKey( PremiumStoreProductData data )
        {
            return data.ID;
        }
    }
}
