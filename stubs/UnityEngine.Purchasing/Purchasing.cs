// Stand-in for UnityEngine.Purchasing (Unity IAP): the app store is not rebuilt and answers unpaid. Initialize
// hands the listener a controller holding the added products; a purchase fails (PaymentDeclined) on the next
// frame and nothing is bought.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Pending
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
    }

    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IStoreConfiguration
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!definitions.Any(d => d.id == id)) definitions.Add(new ProductDefinition(id, type));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration { return StandInStore.Extension<T>(); }
    }

    public static class UnityPurchasing
    {
        /// <summary>Calls listener.OnInitialized with a controller holding the builder's products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized runs before Initialize returns. In Unity IAP it comes later, once the
            // store has answered.
            var store = new StandInStore(listener, builder.definitions.Select(d => new Product(d)));
            listener.OnInitialized(store, store);
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get { return id; } }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string title)
        {
            localizedTitle = title;
        }

        /// <summary>
        /// Every product reports the same fixed price, price string and currency, and its title is
        /// its id. Unity IAP fills this metadata from the store.
        /// </summary>
        public decimal localizedPrice { get { return 0.99m; } }
        public string localizedPriceString { get { return "$0.99"; } }
        public string localizedTitle { get; }
        public string isoCurrencyCode { get { return "USD"; } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata(definition.id);
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// availableToPurchase is always true, and receipt and transactionID are never set, so they
        /// stay null.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; }
        public string transactionID { get; }
    }

    public class ProductCollection
    {
        readonly Product[] products;

        internal ProductCollection(IEnumerable<Product> products) { this.products = products.ToArray(); }

        public Product[] all { get { return products; } }

        public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
    }

    /// <summary>The store the stand-in answers with: the controller and the extensions.</summary>
    public sealed class StandInStore : IStoreController, IExtensionProvider
    {
        static readonly object gate = new object();
        static readonly List<Action> later = new List<Action>();
        readonly IStoreListener listener;

        static StandInStore()
        {
            Engine.AddTicker(RunLater);
        }

        internal StandInStore(IStoreListener listener, IEnumerable<Product> products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; }

        /// <summary>Declined on the next frame.</summary>
        public void InitiatePurchase(Product product)
        {
            Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
        }

        public void ConfirmPendingPurchase(Product product) { }

        public T GetExtension<T>() where T : IStoreExtension { return Extension<T>(); }

        internal static T Extension<T>()
        {
            object extension = new AppleStandIn();
            return extension is T found ? found : default(T);
        }

        static void Later(Action action)
        {
            lock (gate) later.Add(action);
        }

        static void RunLater(float deltaTime)
        {
            Action[] due;
            lock (gate)
            {
                due = later.ToArray();
                later.Clear();
            }
            foreach (var action in due) Engine.Guard(action);
        }

        sealed class AppleStandIn : IAppleExtensions, IAppleConfiguration
        {
            /// <summary>
            /// No receipt is kept, so appReceipt is null, and RestoreTransactions reports false at
            /// once without restoring anything.
            /// </summary>
            public string appReceipt { get { return null; } }

            public void RestoreTransactions(Action<bool> callback) { callback?.Invoke(false); }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    internal static class Namespace
    {
    }
}
