// Stand-in for the Google Play account behind Xamarin.InAppBilling: the products it has bought.
// It has bought nothing; the app never adds to it, only a test's own call does.
using System.Collections.Generic;

namespace Xamarin.InAppBilling
{
    public static class BillingAccount
    {
        static readonly List<string> sPurchased = new List<string>();

        public static void AddPurchase(string productId)
        {
            lock (sPurchased)
                sPurchased.Add(productId);
        }

        public static void Clear()
        {
            lock (sPurchased)
                sPurchased.Clear();
        }

        internal static IList<Purchase> GetPurchases()
        {
            var purchases = new List<Purchase>();
            lock (sPurchased)
            {
                foreach (var productId in sPurchased)
                    purchases.Add(new Purchase { ProductId = productId });
            }
            return purchases;
        }
    }
}
