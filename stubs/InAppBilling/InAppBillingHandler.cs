// Stand-in for Xamarin.InAppBilling.InAppBillingHandler: lists the account's purchases and the
// store's products; no purchase can be made here (no store app), so buying reports the billing
// service unavailable.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Xamarin.InAppBilling
{
    public delegate void OnProductPurchasedDelegate(int response, Purchase purchase, string purchaseData, string purchaseSignature);
    public delegate void OnProductPurchaseErrorDelegate(int responseCode, string sku);

    public class InAppBillingHandler
    {
        /// <summary>
        /// Google Play's BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE.
        /// </summary>
        const int BillingUnavailable = 3;

        readonly Activity mActivity;

        internal InAppBillingHandler(Activity activity)
        {
            mActivity = activity;
        }

        public event OnProductPurchasedDelegate OnProductPurchased;
        public event OnProductPurchaseErrorDelegate OnProductPurchasedError;

        public IList<Purchase> GetPurchases(string itemType)
        {
            return BillingAccount.GetPurchases();
        }

        public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
        {
            IList<Product> products = new List<Product>();
            foreach (var sku in skuList)
                products.Add(new Product { ProductId = sku, Type = itemType });
            return Task.FromResult(products);
        }

        public void BuyProduct(Product product)
        {
            OnProductPurchasedError?.Invoke(BillingUnavailable, product.ProductId);
        }

        /// <summary>
        /// No purchase flow was started, so no result holds a purchase.
        /// </summary>
        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
