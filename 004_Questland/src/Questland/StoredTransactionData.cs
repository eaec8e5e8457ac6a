/*
 * Serializable pair of product type and sub ID; the parameterless constructor leaves ProductType
 * at Unknown and SubID at 0.
 */
using System;

namespace Questland
{
    [Serializable]
    public class StoredTransactionData
    {
        public Store.ProductType ProductType;

        public int SubID;

        public StoredTransactionData()
        {
        }

        public StoredTransactionData( Store.ProductType productType, int subID )
        {
            ProductType = productType;
            SubID = subID;
        }
    }
}
