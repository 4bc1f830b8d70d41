/*
 * Wraps the InAppBilling plugin to fetch product details for several IDs or to buy one product,
 * and reports the outcome through the Result and Message properties instead of return values. Each
 * public method awaits a private worker that connects to the store, makes one request and then
 * disconnects in a finally block. Plugin purchase errors become user-facing text, while other
 * exceptions are logged through LogHelper and reported as the generic server error. The
 * constructor decides which operation has its inputs: the array constructor sets up Items for
 * GetItems, and the single-ID constructor feeds Purchase.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Challenger.Resources;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace Challenger
{
    public class InAppPurchase
    {
        private string _ProductId;
        private string[] _ProductIds;
        /// <summary>
        /// Only the array constructor creates this list; GetItems appends the products the store
        /// returns.
        /// </summary>
        public List<InAppBillingProduct> Items;
        public bool Result { get; set; }
        /// <summary>
        /// Set on failures and in the already-owned purchase case, and never cleared between calls.
        /// </summary>
        public string Message { get; set; }

        public InAppPurchase(string[] ids)
        {
            _ProductIds = ids;
            Items = new List<InAppBillingProduct>();
        }
        public InAppPurchase(string productID)
        {
            _ProductId = productID;
        }

        /// <summary>
        /// Result ends true only when the store connects and the product query finishes without
        /// throwing.
        /// </summary>
        public async Task GetItems()
        {
            Result = await doGetItems();
        }
        private async Task<bool> doGetItems()
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                // A false connect result returns early with the server-error text, and the finally
                // block still disconnects.
                var _result = await billing.ConnectAsync();
                if (!_result)
                {
                    Message = AppResources.ServerError;
                    return await Task.FromResult(false);
                }

                // Items is appended to, not replaced, so calling GetItems twice on one instance
                // adds the products twice.
                var items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, _ProductIds);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
                return await Task.FromResult(true);
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Only four error kinds get text; any other PurchaseError leaves Message as it was
                // while Result becomes false.
                var message = string.Empty;
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        message = "Currently the app store seems to be unavailble. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        message = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    Message = message;
                }

                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'GetItems()':{0}", ex.Message));
                Message = AppResources.ServerError;
                return await Task.FromResult(false);
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed connect.
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Result is true when the store returns a purchase, or when it reports that the product is
        /// already owned.
        /// </summary>
        public async Task Purchase()
        {
            Result = await doPurchase();
        }
        private async Task<bool> doPurchase()
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var result = await billing.ConnectAsync();
                if (!result)
                {
                    Message = AppResources.ServerError;
                    return await Task.FromResult(false);
                }

                var purchase = await CrossInAppBilling.Current.PurchaseAsync(_ProductId, ItemType.InAppPurchase, "");
                // A null purchase with no exception counts as a failure and gets the PurchaseError
                // resource text.
                if (purchase == null)
                {
                    Message = AppResources.PurchaseError;
                    return await Task.FromResult(false);
                }
                else
                {
                    return await Task.FromResult(true);
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                var message = string.Empty;
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        message = "Currently the app store seems to be unavailble. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        message = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                    case PurchaseError.AlreadyOwned:
                        message = "You have already purchased this item.";
                        break;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    Message = message;
                }

                // AlreadyOwned is recognised by comparing the message text, so this case returns
                // true while Message still holds the already-purchased notice.
                if (message == "You have already purchased this item.")
                {
                    return await Task.FromResult(true);
                }

                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'doPurchase()':{0}", ex.Message));
                Message = AppResources.ServerError;
                return await Task.FromResult(false);
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }
    }
}
