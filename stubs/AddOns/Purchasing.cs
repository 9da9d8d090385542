// Stand-in for Unity IAP (UnityEngine.Purchasing), the app store's billing: only the members
// IAPManager calls. The store has no price list (products come back without metadata), answers
// every purchase unpaid and a restore with nothing owned. Only a test's own call to StoreStandIn
// makes it pay or own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string isoCurrencyCode;
    }

    public class ProductDefinition
    {
        public string id;
        public ProductType type;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
    }

    public class ProductCollection
    {
        internal List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.FirstOrDefault(product => product.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal ProductCollection products = new ProductCollection();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.all.Add(new Product { definition = new ProductDefinition { id = id, type = type } });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreStandIn store = new StoreStandIn { listener = listener, catalogue = builder.products };
            // The listener hears OnInitialized before Initialize returns, whereas Unity IAP
            // answers later, once the store has replied, and may call OnInitializeFailed instead.
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>
    /// The store itself. Tests alone call PayPurchases and Own; nothing else sets them.
    /// </summary>
    public class StoreStandIn : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static bool pays;
        static readonly HashSet<string> owned = new HashSet<string>();

        internal IStoreListener listener;
        internal ProductCollection catalogue;

        public static void PayPurchases(bool value)
        {
            pays = value;
        }

        public static void Own(string productId)
        {
            owned.Add(productId);
        }

        public static void Reset()
        {
            pays = false;
            owned.Clear();
        }

        public ProductCollection products
        {
            get { return catalogue; }
        }

        public void InitiatePurchase(Product product)
        {
            if (!pays)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            if (product.definition.type == ProductType.NonConsumable)
            {
                owned.Add(product.definition.id);
            }
            // The result ProcessPurchase returns is dropped here; in Unity IAP a Pending answer
            // keeps the purchase open and has it delivered again until it is confirmed.
            listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            // Any extension asked for is this store itself, so a type it does not implement throws
            // InvalidCastException, where Unity IAP returns the store's own extension object.
            return (T)(IStoreExtension)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in catalogue.all.Where(p => owned.Contains(p.definition.id)))
            {
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
            callback(true);
        }
    }
}
