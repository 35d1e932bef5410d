/*
 * Lets the user search a web store, list the products it returns and download a product as a zip
 * into the local library. Search and product lookups go through Request, which parses the response
 * into StoreProduct entries kept in mCurrentProducts and pushes each one to the store browser
 * window. Downloads go through DownloadFile, which takes a file name from the Content-Disposition
 * header; the caller then unpacks the zip and registers the folder with the library. Callbacks
 * from the web client route every window update through ZSController.InvokeNowOrLater. Initialize
 * must run first, because every path uses mApplication.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using SharpDepend.Storage;
using ValraVo.WindowsManager;
using ImageTools.IO.Jpeg;
using ValraVo.WindowsManager.Windows;
using ImageTools;
using ValraVo.Utils;
using RaltaTo.Core.Utils;

namespace ValraVo.Network.WebServices
{
    public class StoreBrowser : IInternalEngineClass
    {
        private IValraVoApplication mApplication;
        private bool mIsBusy;

        /// <summary>
        /// Holds the products from the current results; each one stays subscribed to
        /// Product_OnProductImageUpdated until ClearProducts removes it.
        /// </summary>
        private List<StoreProduct> mCurrentProducts = new List<StoreProduct>();
        /// <summary>
        /// Null until Search or AddProduct fetches the window, so progress raised before then is
        /// dropped.
        /// </summary>
        private IWindowStoreBrowser mStoreWindow;
            
        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
        }

        /// <summary>
        /// Linear scan that returns the first product with a matching id, or null when none
        /// matches.
        /// </summary>
        private StoreProduct GetProduct(int byId)
        {
            foreach (StoreProduct p in mCurrentProducts)
            {
                if (p.Id == byId) return p;
            }

            return null;
        }

        internal void ShowDialog()
        {
            mApplication.Core.Windows.ShowWindow<IWindowStoreBrowser>();
        }

        internal void ShowDialogAndDownloadProductZip(int productZipId)
        {
            // Show the dialog.
            IWindowStoreBrowser window = mApplication.Core.Windows.ShowWindow<IWindowStoreBrowser>();
            // Empties the window's list so that only the looked-up product appears.
            window.OnClearProducts();
            // The callback runs after Request has parsed and added the products, so GetProduct can
            // find the one requested; if the response lacked it, null is passed to
            // OnSelectProduct.
            Request(PrireNexAccountManager.WebPage + "WebServices/SearchStore?productId=" + productZipId, delegate()
            {
                // Find the requested product.
                StoreProduct product = GetProduct(productZipId);

                mApplication.Core.ZSController.InvokeNowOrLater(delegate()
                {
                    window.OnSelectProduct(product);
                });
            });
        }

        internal void ShowDialogAndDownloadProductFile(int productFileId)
        {
            // Show the dialog.
            mApplication.Core.Windows.ShowWindow<IWindowStoreBrowser>();
        }

        private void AddProduct(StoreProduct product)
        {
            // Matched by the unsubscribe in ClearProducts, so cleared products no longer push
            // updates to the window.
            product.OnProductImageUpdated += Product_OnProductImageUpdated;
            mCurrentProducts.Add(product);

            // Because searches the adding of products is done in a separate thread,
            // it must be the host thread who shows new product.
            mApplication.Core.ZSController.InvokeNowOrLater(delegate()
            {
                IWindowBase wd;
                // The window is fetched again on each add; while it is closed the product is still
                // kept in the list but not shown.
                mStoreWindow = mApplication.Core.Windows.GetWindow<IWindowStoreBrowser>(out wd);
                if (wd.IsOpen)
                {
                    mStoreWindow.OnProductAdded(product);
                }
            });
        }

        private void ClearProducts()
        {
            foreach(StoreProduct product in mCurrentProducts)
            {
                product.OnProductImageUpdated -= Product_OnProductImageUpdated;
            }
            mCurrentProducts.Clear();
            // Depends on mStoreWindow having been set, which Search does just before it calls
            // this.
            mStoreWindow.OnClearProducts();
        }

        private void Product_OnProductImageUpdated(object sender, EventArgs args)
        {
            // The image is downloaded in another thread, not the main thread.
            // Therefore it must be invoked in the host thread.
            mApplication.Core.ZSController.InvokeNowOrLater(delegate()
            {
                mStoreWindow.OnProductUpdated((StoreProduct)sender);
            });
        }

        public void Search(string freeText)
        {
            // If not busy.
            if (!mIsBusy)
            {
                // Loading progress runs 0.3, then 0.5, and later 1 and -1 from the request
                // callback.
                RaiseOnLoadingStoreState(0.3);
                IWindowBase wd;
                mStoreWindow = mApplication.Core.Windows.GetWindow<IWindowStoreBrowser>(out wd);
                // If the window is opened.
                if(wd.IsOpen)
                {
                    // Clear the window.
                    ClearProducts();
                    // Do the request.
                    Request(PrireNexAccountManager.WebPage + "WebServices/SearchStore?categoryId=-1&productType=-1&freeText=" + freeText,
                        delegate()
                        {
                        });
                }
                // Raised as soon as the request has started, not when it finishes, because Request
                // returns before the response arrives.
                RaiseOnLoadingStoreState(0.5);
            }
        }

        internal void DownloadStoreProduct(StoreProduct product)
        {
            // DownloadZip is treated as a path relative to the store web page.
            DownloadStoreProduct(product.DownloadZip);
        }

        internal void DownloadStoreProduct(string productZipId)
        {
            // Creates the download url.
            string downloadEntry = PrireNexAccountManager.WebPage + productZipId;
            // Paired with EndDownloadingLibrary under the same downloadEntry key once the zip is
            // unpacked.
            mApplication.Core.Library.BeginDownloadingLibrary(downloadEntry, "Downloading product " + productZipId);
            DownloadFile(downloadEntry, delegate(Stream stream, string filename)
            {
                string rootDir = mApplication.GetNativeDocumentPath("DownloadsFromStore/Samples/");

                // Unpack the zip.
                string destinationPath = rootDir + filename + "/";
                // For example, a file name of "Kit.zip" unpacks into
                // "<documents>/DownloadsFromStore/Samples/Kit.zip/", so the extension stays in the
                // folder name.
                FileUtils.UnpackZip(stream, destinationPath);
                
                mApplication.Core.Library.EndDownloadingLibrary(downloadEntry);

                // Invoke the adding later.
                mApplication.Core.ZSController.InvokeNowOrLater(delegate()
                {
                    // The existence check means downloading the same product again does not
                    // register its folder twice.
                    if (!mApplication.Core.Library.PathExist(destinationPath)) mApplication.Core.Library.AddPath(destinationPath);
                });
            });
        }

        private void Request(string url, Action requestCompleted)
        {
            IWebClient client = WebClientRegistration.CreateWebClient();
            client.OpenReadCompleted += delegate(object sender, OpenReadCompletedEventArgs e)
            {
                // Only text/html responses whose length is not 13 are parsed; any other response
                // skips straight to the completion progress.
                if (e.ContentType.Equals("text/html") && e.Stream.Length != 13)
                {
                    CustomNode node = new CustomNode();

                    // The root node must be named SearchStoreResult, and each child describes one
                    // product; children that Parse rejects with null are skipped.
                    node.SetData(new SharpDepend.Storage.DataFormats.SimpleC2(), e.Stream);

                    if (node.Name.Equals("SearchStoreResult"))
                    {
                        foreach (CustomNode p in node.Nodes)
                        {
                            StoreProduct product = StoreProduct.Parse(this, p);
                            if (product != null) AddProduct(product);
                        }
                    }
                }

                // 1 marks completion and -1 resets the indicator; requestCompleted runs on the web
                // client's callback thread, not the host thread.
                RaiseOnLoadingStoreState(1);
                RaiseOnLoadingStoreState(-1);
                mIsBusy = false;

                requestCompleted();
            };

            client.OpenReadAsync(new Uri(url));
        }

        internal void DownloadFile(string url, Action<Stream, string> downloadCompleted)
        {
            RaiseOnDownloadingState(0.2);

            IWebClient client = WebClientRegistration.CreateWebClient();

            // Declare
            DownloadProgressChangedEventHandler method1 = null;
            // The variable is set to null first so the delegate can refer to itself and
            // unsubscribe on the first progress event, which reports 0.7 only once.
            method1 = delegate(object sender, DownloadProgressChangedEventArgs e)
            {
                (sender as IWebClient).DownloadProgressChanged -= method1;
                RaiseOnDownloadingState(0.7);
            };
            
            client.DownloadProgressChanged += method1;

            // Declare
            OpenReadCompletedEventHandler method2 = null;

            // Also unsubscribes itself, so a reused client would not call this completion twice.
            method2 = delegate(object sender, OpenReadCompletedEventArgs e)
            {
                RaiseOnDownloadingState(0.9);
                (sender as IWebClient).OpenReadCompleted -= method2;

                string filename = "Unknown";

                if (e.ContentHeaders.ContainsKey("Content-Disposition"))
                {
                    string disposition = e.ContentHeaders["Content-Disposition"];
                    // Adding 9 skips the text "filename="; for example, 'attachment;
                    // filename="Kit.zip"' gives '"Kit.zip"', which becomes Kit.zip after the
                    // quotes are removed.
                    int indexFilename = disposition.IndexOf("filename=") + 9;
                    filename = disposition.Substring(indexFilename);
                    filename = filename.Replace("\"", "");
                    filename = StringUtils.GetFilenameFromFullPath(filename);
                    // An empty name, "." or "..", or a name that still contains a slash, falls
                    // back to "Unknown".
                    if (filename.Length == 0 || filename == "." || filename == ".." || filename.IndexOfAny(new[] { '/', '\\' }) >= 0)
                    {
                        filename = "Unknown";
                    }
                }

                // The callback consumes the stream synchronously, so 1 and -1 are reported only
                // after unpacking has finished.
                downloadCompleted(e.Stream, filename);

                RaiseOnDownloadingState(1);
                RaiseOnDownloadingState(-1);
            };
            client.OpenReadCompleted += method2;

            client.OpenReadAsync(new Uri(url));
            // Download progress therefore runs 0.2, 0.5, then 0.7 on the first progress event,
            // 0.9, 1 and -1.
            RaiseOnDownloadingState(0.5);
        }

        private void RaiseOnDownloadingState(double percent)
        {
            // The window is copied to a local so the queued delegate uses the window that was
            // current when the progress was raised.
            IWindowStoreBrowser win = mStoreWindow;
            if (win != null) mApplication.Core.ZSController.InvokeNowOrLater(delegate()
            {
                win.OnDownloadingState(percent);
            });
        }

        private void RaiseOnLoadingStoreState(double percent)
        {
            IWindowStoreBrowser win = mStoreWindow;
            if (win != null) mApplication.Core.ZSController.InvokeNowOrLater(delegate()
            {
                win.OnLoadingStoreState(percent);
            });
        }
    }
}
