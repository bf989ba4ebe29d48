// Stand-in for Unity IAP store (UnityEngine.Purchasing): initialises at once, lists the products as not owned, and declines every purchase unless a test switches it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2,
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0,
        Pending = 1,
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
        Unknown = 7,
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
        NoProductsAvailable = 1,
        AppNotKnown = 2,
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>Store-specific identifiers of a product: {id, store names...}.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) m_Ids[store] = id;
        }

        internal string ForStore(string store)
        {
            string id;
            return m_Ids.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_Ids.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; private set; }

        /// <summary>
        /// Always true in this stub, whereas Unity IAP takes this from the store's product
        /// metadata.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_Products;

        internal ProductCollection(List<Product> products)
        {
            m_Products = products;
        }

        public Product WithID(string id)
        {
            foreach (Product p in m_Products)
                if (p.definition.id == id) return p;
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance() { return s_Instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored, since this stub has no store backend to configure.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the GooglePlay id is ever chosen, falling back to the plain id, whereas Unity
            // IAP picks the id for the store actually in use.
            string storeId = (storeIDs == null ? null : storeIDs.ForStore(StandInStore.StoreName)) ?? id;
            definitions.Add(new ProductDefinition(id, storeId, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialises at once: listener.OnInitialized with the configured products, none owned.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition d in builder.definitions) products.Add(new Product(d));
            Debug.Log("[store] initialised with " + products.Count + " product(s), none owned");
            StandInStore.Controller controller = new StandInStore.Controller(listener, new ProductCollection(products));
            // Initialisation in this stub always succeeds on the next frame and never calls
            // OnInitializeFailed, unlike a real store, which may fail.
            Engine.NextFrame(delegate { listener.OnInitialized(controller, controller); });
        }
    }

    /// <summary>Stand-in extra: the store's behaviour switches, for tests.</summary>
    public static class StandInStore
    {
        /// <summary>The store whose product ids are used.</summary>
        public const string StoreName = GooglePlay.Name;

        /// <summary>When true, a purchase succeeds (ProcessPurchase); by default every purchase fails as unpaid
        /// (OnPurchaseFailed with PaymentDeclined). Only a test sets it.</summary>
        public static bool PurchasesSucceed { get; set; }

        internal sealed class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener m_Listener;
            private readonly ProductCollection m_Products;

            internal Controller(IStoreListener listener, ProductCollection products)
            {
                m_Listener = listener;
                m_Products = products;
            }

            public ProductCollection products { get { return m_Products; } }

            public void InitiatePurchase(Product product)
            {
                if (product == null) throw new ArgumentNullException("product");
                // The listener is called at once from within InitiatePurchase, whereas Unity IAP
                // reports the outcome later, once the store has answered; any Pending result that
                // ProcessPurchase returns is ignored.
                if (PurchasesSucceed)
                {
                    Debug.Log("[store] purchase of " + product.definition.storeSpecificId + " paid");
                    m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    Debug.Log("[store] purchase of " + product.definition.storeSpecificId + " declined (unpaid)");
                    m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                // The controller is cast to whatever extension type is asked for, so only
                // IAppleExtensions works; any other type throws InvalidCastException instead of
                // returning that store's extension.
                return (T)(object)this;
            }

            /// <summary>Nothing is owned: nothing to restore.</summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                // Reports success at once, without calling any store.
                if (callback != null) callback(true);
            }
        }
    }
}
