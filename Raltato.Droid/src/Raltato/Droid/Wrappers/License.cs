/*
 * Tracks whether the in-app product "fullversion" is owned, and starts its purchase, through a
 * Google Play in-app billing connection. The constructor first reads a cached flag from private
 * shared preferences and then connects to the billing service. Once connected, the flag is reset
 * and set again only if the owned "inapp" purchases include the product, which also rewrites the
 * cache. Buy queries the store inventory and starts a purchase flow. The hosting activity must
 * pass that flow's result to OnActivityResult so the billing handler can finish it and raise the
 * purchased or error events.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Xamarin.InAppBilling;
using SharpDepend;
using static SharpDepend.Manager;
using Android.Content;
using ValraVo.Utils;
using Android.Runtime;
using RaltaTo.Core.Utils;

namespace Raltato.Droid.Wrappers
{
    class License : ILicenseManager
    {
        /// <summary>
        /// Name of the shared-preferences file; the constructor and SaveLicenseToDisk must both use
        /// it, together with the entry key "k", for the cached flag to be found.
        /// </summary>
        const string PreferenceKey = "zslf";
        Activity mActivity;
        InAppBillingServiceConnection _serviceConnection;

        /// <summary>
        /// The whole list is passed to the inventory query, but only its first entry is compared
        /// against purchases and inventory items.
        /// </summary>
        List<string> SKU;
        bool m_IsFullVersion;

        public License (Activity activity)
        {
            // The billing public key is built by StringUtils.Unify from eight parts and an index
            // array; the connection created below receives the result.
            var key = StringUtils.Unify(new string[] { "PLACEHOLDER_BILLING_KEY_PART_1", 
                "PLACEHOLDER_BILLING_KEY_PART_2", "PLACEHOLDER_BILLING_KEY_PART_3", "PLACEHOLDER_BILLING_KEY_PART_4", 
                "PLACEHOLDER_BILLING_KEY_PART_5", "PLACEHOLDER_BILLING_KEY_PART_6", "PLACEHOLDER_BILLING_KEY_PART_7", "PLACEHOLDER_BILLING_KEY_PART_8" },
                 new int[] { 1, 0, 3, 5, 7, 6, 4, 2 });

            SKU = new List<string>(){ "fullversion" };

            mActivity = activity;
            var prefs = activity.GetSharedPreferences(PreferenceKey, FileCreationMode.Private);
            var val = prefs.GetString("k", null);
            Android.Util.Log.Debug("p", "fv:" + val);
            // Only the exact string "1", as written by SaveLicenseToDisk, enables the full version
            // before the store answers; a missing entry leaves the flag false.
            if (val != null && val.Equals("1"))
            {
                IsFullVersion = true;
                Android.Util.Log.Debug("p", "IsFullVersion: " + IsFullVersion.ToString() + " (from local)");
            }

            _serviceConnection = new InAppBillingServiceConnection(activity, key);
            // Runs after Connect succeeds; the purchase handlers are attached here because
            // BillingHandler is only used once the connection is up.
            _serviceConnection.OnConnected += () =>
            {
                // The value read from disk is dropped here, so after connecting the flag reflects
                // only what the store reports.
                IsFullVersion = false;
                Android.Util.Log.Debug("p", "InAppBillingServiceConnection connected.");
                _serviceConnection.BillingHandler.OnProductPurchased += BillingHandler_OnProductPurchased;
                _serviceConnection.BillingHandler.OnProductPurchasedError += BillingHandler_OnProductPurchasedError;
                var items = _serviceConnection.BillingHandler.GetPurchases("inapp");
                Android.Util.Log.Debug("p", "prdc: " + items.Count);
                if (items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        Android.Util.Log.Debug("p", "prd: " + item.ProductId);
                        // Stops at the first matching purchase after caching it; purchases of
                        // other products are ignored.
                        if (item.ProductId.Equals(SKU[0]))
                        {
                            SaveLicenseToDisk();
                            IsFullVersion = true;
                            return;
                        }
                    }
                }
            };
            _serviceConnection.OnInAppBillingError += _serviceConnection_OnInAppBillingError;
            // Connect is called last so that both event handlers are attached before it starts.
            _serviceConnection.Connect();
        }

        void _serviceConnection_OnInAppBillingError(InAppBillingErrorType error, string message)
        {
            Android.Util.Log.Debug("p", "InAppBillingErrorType: error: " + error.ToString() + ", " + message);
        }

        internal void Disconnect()
        {
            _serviceConnection.Disconnect();
        }

        void BillingHandler_OnProductPurchasedError(int responseCode, string sku)
        {
            DialogManager.Show("Error while purchase product.", "Purchased error", DialogIcon.Warning);
        }

        /// <summary>
        /// Raised by the billing handler for a completed purchase; marks the full version, persists
        /// it so the next start enables it before connecting, and tells the user.
        /// </summary>
        void BillingHandler_OnProductPurchased(int response, Purchase purchase, string purchaseData, string purchaseSignature)
        {
            IsFullVersion = true;
            Android.Util.Log.Debug("p", "IsFullVersion: " + IsFullVersion.ToString());
            SaveLicenseToDisk();
            DialogManager.Show("Full version is now activated." , "Full version", DialogIcon.Information);
        }

        /// <summary>
        /// Writes the same "k" = "1" entry the constructor reads; Apply commits the change
        /// asynchronously.
        /// </summary>
        private void SaveLicenseToDisk()
        {
            var prefsEdit = mActivity.GetSharedPreferences(PreferenceKey, FileCreationMode.Private).Edit();
            prefsEdit.PutString("k", "1");
            prefsEdit.Apply();
        }

        public bool IsFullVersion {
            get{ return m_IsFullVersion; }
            set{ m_IsFullVersion = value;}
        }

        /// <summary>
        /// Declared async void, so the caller gets no task to wait on and continues as soon as the
        /// inventory query starts.
        /// </summary>
        public async void Buy()
        {
            var productList = await _serviceConnection.BillingHandler.QueryInventoryAsync(SKU, "inapp");
            // A null or empty inventory shows a warning; an inventory whose items all differ from
            // the product id does nothing at all.
            if (productList != null && productList.Count > 0)
            {
                foreach (var product in productList)
                {
                    if (product.ProductId.Equals(SKU[0]))
                    {
                        _serviceConnection.BillingHandler.BuyProduct(product);
                        Android.Util.Log.Debug("p", "Buy: " + product);
                    }
                }
            }
            else
            {
                DialogManager.Show("There was a problem to find product to buy, try to restart phone or clear the app data in phone settings and try again. Contact the developer if the problem still happens.", "Purchased problem", DialogIcon.Warning);
            }
        }

        /// <summary>
        /// Must be called from the activity's OnActivityResult so the billing handler can complete
        /// the purchase flow. The switch looks only at resultCode, so a Canceled result from any
        /// request code shows the cancel dialog.
        /// </summary>
        internal void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Android.Util.Log.Debug("p", "OnActivityResult, requestCode: " + requestCode + ", resultCode: " + resultCode.ToString());
            _serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
            switch (resultCode)
            {
                case Result.Ok:
                    break;
                case Result.Canceled:
                    DialogManager.Show("Purchase was canceled.", "Purchased canceled", DialogIcon.Warning);
                    break;
                case Result.FirstUser:
                    break;
            }
        }
    }
}
