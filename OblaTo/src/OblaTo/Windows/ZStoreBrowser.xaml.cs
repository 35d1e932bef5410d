/*
 * Lists store products pushed in by the application's controller and shows the selected product's
 * image, description and files. The host must call Initialize first, because the search, download
 * and close handlers use the stored application and window. The controller fills the list through
 * OnClearProducts and OnProductAdded, refreshes a product through OnProductUpdated and reports
 * progress through the two state callbacks. User actions such as searching and downloading go back
 * to the controller.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValraVo.WindowsManager.Windows;


using ValraVo;
using ValraVo.WindowsManager;

using ValraVo.Network.WebServices;

namespace OblaTo.Windows
{
    /// <summary>
    /// Logique d'interaction pour ZStoreBrowser.xaml
    /// </summary>
    public partial class ZStoreBrowser : UserControl, IWindowStoreBrowser
    {
        /// <summary>
        /// Set only by Initialize and null until then, so it must be set before any text change or
        /// button click reaches the handlers.
        /// </summary>
        private IValraVoApplication mApplication;
        private IWindowBase mWindow;

        public string Title { get { return "Store browser"; } }

        public ZStoreBrowser()
        {
            InitializeComponent();
        }

        public void Initialize( IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnClearProducts()
        {
            StoreProductList.Items.Clear();
        }
        public void OnProductAdded(StoreProduct product)
        {
            StoreProductList.Items.Add(product);
        }

        public void OnShown(object parameter)
        {
        }

        private void StoreProductList_SelectionChanged( object sender, SelectionChangedEventArgs e)
        {
            // Selection becomes null when OnClearProducts empties the list; that case is skipped,
            // so the earlier details stay on screen.
            var product = StoreProductList.SelectedItem as StoreProduct;

            if(product != null)
            {
                OnSelectProduct(product);
            }
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires on every text change, so each keystroke sends one search with the whole
            // current text.
            mApplication.Core.ZSController.SearchOnStore(SearchText.Text);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            mWindow.Close();
        }

        private void StoreProductFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            // Works on the list's selected product; with nothing selected the click does nothing.
            var product = StoreProductList.SelectedItem as StoreProduct;

            if (product != null)
            {
                mApplication.Core.ZSController.DownloadStoreProduct(product);
            }
        }

        public void OnDownloadingState(double percent)
        {
            DownloadProgressbar.Value = percent;
        }

        public void OnLoadingStoreState(double percent)
        {
            LoadingProgressbar.Value = percent;
        }

        public void OnProductUpdated( StoreProduct product)
        {
            // SelectedItem is typed as object, so == compares references, and updates for any
            // product other than the selected instance are ignored.
            if( StoreProductList.SelectedItem == product)
            {
                if (product.ProductMainImage != null)
                {
                    // BitmapImage reads the stream from its current position, so an earlier decode
                    // would leave it at the end without this rewind.
                    product.ProductMainImage.Position = 0;
                    var imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    imageSource.StreamSource = product.ProductMainImage;
                    imageSource.EndInit();

                    ProductMainImage.Source = imageSource;
                }
                else
                {
                    ProductMainImage.Source = null;
                }
            }
        }

        public void OnSelectProduct(StoreProduct product)
        {
            // Reuses the update path to show the image; this shows it only because the product is
            // already the selected item when the selection handler calls here.
            OnProductUpdated(product);

            ProductText.Text = product.Description;

            // Cleared first so that files from the previously selected product do not remain.
            StoreProductFileList.Items.Clear();

            foreach(var b in product.Files)
            {
                StoreProductFileList.Items.Add(b);
            }
        }
    }
}
