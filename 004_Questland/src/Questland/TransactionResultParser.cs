/*
 * Reads the outcome of a store purchase check and passes it to the store. ParseData resets state
 * and maps the result code through ServerDictionary. It then turns each entry of
 * confirmed_products, a list of [type, subID, transactionID], into a verified product and drops
 * matching saved sub-IDs from settings. NotifyFinished hands the result and products to
 * GameMaster.Store and clears them, so this state lives only between one parse and its notify.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class TransactionResultParser : Parser<NullRevertible, NullData>
    {
        private const string TAG_RESULT = "result";
        private const string TAG_CONFIRMED_PRODUCTS = "confirmed_products";
        /// <summary>
        /// Shared between ParseData and NotifyFinished and reused across responses, so it is
        /// cleared at both ends.
        /// </summary>
        private readonly List<PremiumStoreProduct.Verified> _products = new List<PremiumStoreProduct.Verified>();
        private Store.TransactionResult _result;

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            // Reset first so a response without a result tag reports Unknown rather than the
            // previous outcome.
            _result = Store.TransactionResult.Unknown;
            _products.Clear();
            TryParseEnum(TAG_RESULT, data, ref _result, ServerDictionary.GetStoreTransactionResult);
            var productsData = ConvertToList(TAG_CONFIRMED_PRODUCTS, data);
            if (productsData != null)
            {
                for (var i = 0; i < productsData.Count; i++)
                {
                    // These defaults remain for missing positions: Unknown type, sub-ID -1 and a
                    // null transaction ID.
                    var productType = Store.ProductType.Unknown;
                    var subID = -1;
                    string transactionID = null;
                    var product = productsData[i].ConvertToObject<List<object>>();
                    TryParseEnumFromList(0, product, ref productType, ServerDictionary.GetPremiumStoreProductType);
                    TryParseFromList(1, product, ref subID);
                    TryParseFromList(2, product, ref transactionID);
                    // Removes every saved transaction with the same type and sub-ID; for example,
                    // a confirmed (type X, 3) clears all stored (X, 3) entries.
                    GameplaySettings.TransactionSubIDs.Modify(savedIDs =>
                    {
                        savedIDs.RemoveAll(storedTransaction => storedTransaction.ProductType == productType && storedTransaction.SubID == subID);
                        return savedIDs;
                    });
                    _products.Add(new PremiumStoreProduct.Verified
                    {
                        Type = productType,
                        SubID = subID,
                        TransactionID = transactionID,
                    });
                }
            }
            else
            {
                GLog.Error("Received products are not list or we didn't received: confirmed_products tag in response");
                StoreLogger.Log("Received products are not list or we didn't received: confirmed_products tag in response", true);
                // The dictionary check only adds a log line. Products stay empty, and the store
                // still receives the result in NotifyFinished.
                try
                {
                    var productsDictionary = ConvertToDict(TAG_CONFIRMED_PRODUCTS, data);
                    if (productsDictionary != null)
                    {
                        GLog.Error("Received products are not list they are DICTIONARY!!!");
                        StoreLogger.Log("Received products are not list they are DICTIONARY!!!", true);
                    }
                }
                catch
                {
                    GLog.Stat("Exception was trown trying convert to dict products list");
                    StoreLogger.Log("Exception was trown trying convert to dict products list", false);
                }
            }
        }

        public override void NotifyFinished()
        {
            // The store receives this same list object, which is cleared right after the call
            // returns.
            GameMaster.Store.OnTransactionResult(_result, _products);
            _result = Store.TransactionResult.Unknown;
            _products.Clear();
        }
    }
}
