// Stand-in for the Plugin.InAppBilling package: a store that answers "unpaid". Nothing is ever
// purchased: PurchaseAsync prints "[billing] <product> not purchased" and returns null, as for a
// purchase that did not go through. Only a test may give another answer, by setting
// CrossInAppBilling.PurchaseAnswer (the app and the host never set it).
// The store's product data is not at hand, so GetProductInfoAsync answers each requested product id
// with the id as description and "-" as price.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static readonly IInAppBilling _Current = new UnpaidStore();

        public static IInAppBilling Current
        {
            get { return _Current; }
        }

        /// <summary>
        /// Test hook: the store's answer to a purchase of a product id (return a purchase, return
        /// null, or throw InAppBillingPurchaseException). Null means unpaid.
        /// </summary>
        public static Func<string, InAppBillingPurchase> PurchaseAnswer { get; set; }
    }

    class UnpaidStore : IInAppBilling
    {
        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.FromResult(true);
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            IEnumerable<InAppBillingProduct> products = productIds
                .Select(id => new InAppBillingProduct(id, id, "-"))
                .ToList();
            return Task.FromResult(products);
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            var answer = CrossInAppBilling.PurchaseAnswer;
            if (answer != null)
            {
                return Task.FromResult(answer(productId));
            }
            Console.WriteLine("[billing] " + productId + " not purchased");
            return Task.FromResult<InAppBillingPurchase>(null);
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
    }

    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        AlreadyOwned
    }

    public class InAppBillingProduct
    {
        public InAppBillingProduct(string productId, string description, string localizedPrice)
        {
            ProductId = productId;
            Description = description;
            LocalizedPrice = localizedPrice;
        }

        public string ProductId { get; }
        public string Description { get; }
        public string LocalizedPrice { get; }
    }

    public class InAppBillingPurchase
    {
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
