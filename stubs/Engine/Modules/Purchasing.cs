// Stands in for the engine's in-app purchasing (UnityEngine.Purchasing and .Extension). The store
// starts with the products of the configuration it is given, with no price or text from any shop.
// It answers unpaid: a purchase started from the game fails as declined. Only a test's own call to
// UnityPurchasing.PurchaseForTest hands a purchase to the game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }

    public interface IStoreConfiguration { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
        NoProductsAvailable = 1,
        AppNotKnown = 2
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0,
        ExistingPurchasePending = 1,
        ProductUnavailable = 2,
        SignatureInvalid = 3,
        UserCancelled = 4,
        PaymentDeclined = 5,
        DuplicateTransaction = 6,
        Unknown = 7
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0,
        Pending = 1
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public ProductType type { get; }

        public override string ToString()
        {
            return id + " (" + type + ")";
        }
    }

    /// <summary>What a shop would tell about a product; no shop answers here, so it is blank.</summary>
    public class ProductMetadata
    {
        public string localizedPriceString { get; } = string.Empty;
        public string localizedTitle { get; } = string.Empty;
        public string localizedDescription { get; } = string.Empty;
        public string isoCurrencyCode { get; } = string.Empty;
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }

        public bool hasReceipt
        {
            get { return !string.IsNullOrEmpty(receipt); }
        }
    }

    public class ProductCollection
    {
        private readonly Product[] _products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            _products = products.ToArray();
        }

        public Product[] all
        {
            get { return _products; }
        }

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule Module = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return Module;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        private ConfigurationBuilder() { }

        /// <summary>
        /// The modules are ignored and every builder starts empty. In Unity the modules decide
        /// which platform store is used.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        internal IEnumerable<ProductDefinition> Products
        {
            get { return _products; }
        }

        /// <summary>The store's settings for a platform; no platform's store runs here, so none.</summary>
        public T Configure<T>() where T : IStoreConfiguration
        {
            return default(T);
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            foreach (ProductDefinition product in products)
            {
                if (_products.All(p => p.id != product.id))
                    _products.Add(product);
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static Store _store;

        /// <summary>Starts the store with the configured products and tells the listener it is ready.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // The listener hears OnInitialized before this method returns and never hears
            // OnInitializeFailed. Unity's initialization reports to the listener later, once the
            // store answers.
            _store = new Store(listener, builder.Products.Select(d => new Product(d)));
            listener.OnInitialized(_store, _store);
        }

        /// <summary>For tests only: hands the game a purchase of the product with the given
        /// transaction and receipt, as the shop would after a payment; the listener's answer is returned.</summary>
        public static PurchaseProcessingResult PurchaseForTest(string productId, string transactionId, string receipt)
        {
            if (_store == null)
                throw new InvalidOperationException("The store is not initialized");
            Product product = _store.products.WithID(productId);
            if (product == null)
                throw new ArgumentException("No product " + productId + " in the store's configuration");
            product.transactionID = transactionId;
            product.receipt = receipt;
            return _store.Deliver(product);
        }

        private sealed class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;
            private readonly HashSet<Product> _pending = new HashSet<Product>();

            internal Store(IStoreListener listener, IEnumerable<Product> products)
            {
                _listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            /// <summary>Nothing is paid here: the purchase fails as declined.</summary>
            public void InitiatePurchase(Product product, string payload)
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }

            public void ConfirmPendingPurchase(Product product)
            {
                _pending.Remove(product);
            }

            internal PurchaseProcessingResult Deliver(Product product)
            {
                PurchaseProcessingResult result = _listener.ProcessPurchase(new PurchaseEventArgs(product));
                if (result == PurchaseProcessingResult.Pending)
                    _pending.Add(product);
                return result;
            }

            /// <summary>No platform store's extensions exist here.</summary>
            public T GetExtension<T>() where T : IStoreExtension
            {
                return default(T);
            }
        }
    }
}
