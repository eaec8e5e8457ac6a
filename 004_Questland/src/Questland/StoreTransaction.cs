/*
 * Serializable record of one purchase, holding product and transaction IDs, receipts, state,
 * signature, token, order ID and timestamp. ToString lists the identifying fields on
 * CRLF-separated lines and leaves out both receipts and the status.
 */
using System;

namespace Questland
{
    [Serializable]
    public class StoreTransaction
    {
        public enum State
        {
            Purchasing,
            Purchased,
            Failed,
            Restored,
            Deferred
        }

        public string ProductIdentifier;
        public string TransactionIdentifier;
        public string ReceiptFromTransaction;
        public string ReceiptFromFile;
        public State TransactionStatus;
        public string Signature;
        public string TransactionToken;
        public string PurchaseOrderId;
        public long PurchaseTimestamp;

        public override string ToString()
        {
            return ( "Product id:" + ProductIdentifier + "\r\n" +
                "Transaction id:" + TransactionIdentifier + "\r\n" +
                "Signature:" + Signature + "\r\n" +
                "Transaction Token: " + TransactionToken + "\r\n" +
                "Purchase Order id:" + PurchaseOrderId + "\r\n" +
                "Purchase Timestamp:" + PurchaseTimestamp
            );
        }
    }
}
