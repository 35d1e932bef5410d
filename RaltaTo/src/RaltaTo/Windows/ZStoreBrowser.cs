/*
 * A store browser: search text is sent to ZSController.SearchOnStore, and the controller fills the
 * product list back through OnClearProducts and OnProductAdded. Tapping a product calls
 * OnSelectProduct, which selects it, shows its description and main image, and lists its files
 * with icons chosen from each file path. OnProductUpdated refreshes the detail pane only for the
 * selected product. Download starts the download of the selected product, switches the host to the
 * library page and closes this window. Progress callbacks write their values into two progress
 * bars.
 */
using System;
using System.Collections.Generic;
using RaltaTo.Classes.Primitives;
using Xamarin.Forms;
using RaltaTo.Classes;
using SoundEngine3.DspPlugins;
using ValraVo.WindowsManager.Windows;
using ValraVo;
using ValraVo.Network.WebServices;
using static SharpDepend.Manager;
using ValraVo.WindowsManager;
using System.IO;

namespace RaltaTo.Windows
{
    class ZStoreBrowser : Grid, IWindowStoreBrowser
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;

        internal ZEntry SearchText;

        internal SimpleListBox StoreProductList, StoreProductFileList;

        internal ZLabel ProductText;

        internal Image ProductMainImage;

        internal ZButton Download;

        internal ProgressBar DownloadProgressbar;
        internal ProgressBar LoadingProgressbar;


        public string Title { get { return "Store browser"; } }

        public ZStoreBrowser()
        {
            // Four rows: a fixed search row, two equal star rows and a fixed bottom row, both
            // fixed rows at XExt.XSize(80). The two star columns split the width evenly.
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(XExt.XSize(80)) });
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40, GridUnitType.Star) });
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40, GridUnitType.Star) });
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(XExt.XSize(80)) });
            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });
            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });

            this.SearchText = new RaltaTo.Classes.Primitives.ZEntry();
            this.SearchText.TextChanged += SearchText_TextChanged;

            this.Children.Add(SearchText);

            // Detail pane in row 1, column 1, stacking the image, the description and a
            // fixed-height Download button row.
            var c = new Grid();
            Grid.SetRow(c, 1);
            Grid.SetColumn(c, 1);
            this.Children.Add(c);
            c.RowDefinitions.Add(new RowDefinition());
            c.RowDefinitions.Add(new RowDefinition());
            c.RowDefinitions.Add(new RowDefinition() { Height = XExt.XSize(80) });

            ProductMainImage = new Image();
            ProductMainImage.BackgroundColor = Color.Black;

            c.Children.Add(ProductMainImage);

            ProductText = new ZLabel();
            Grid.SetRow(ProductText, 1);
            c.Children.Add(ProductText);

            Download = new Classes.Primitives.ZButton();
            Grid.SetRow(Download, 2);
            Download.Text = "Download";
            c.Children.Add(Download);

            Download.Clicked += Download_Clicked;

            // The product list spans rows 1 and 2 of column 0, while the file list sits under the
            // detail pane in column 1.
            StoreProductList = new SimpleListBox("Products");
            Grid.SetRow(StoreProductList, 1);
            Grid.SetRowSpan(StoreProductList, 2);
            this.Children.Add(StoreProductList);

            StoreProductFileList = new SimpleListBox("Products");
            Grid.SetRow(StoreProductFileList, 2);
            Grid.SetColumn(StoreProductFileList, 1);
            this.Children.Add(StoreProductFileList);

            DownloadProgressbar = new ProgressBar();
            LoadingProgressbar = new ProgressBar();


        }

        void Download_Clicked(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected, and then no download is started.
            StoreProduct p = (StoreProduct)StoreProductList.SelectedItem;
            if (p != null)
            {
                mApplication.Core.ZSController.DownloadStoreProduct(p);
                // Order: request the download, show the library page, then close this window.
                mApplication.HostWindow.ShowPage<ValraVo.ApplicationInterface.ILibraryInterface>();
                mWindow.Close();

            }
        }

        void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change, including each keystroke, triggers a new store search.
            mApplication.Core.ZSController.SearchOnStore(SearchText.Text);
        }


        #region IWindow Related

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            this.mApplication = application;
            this.mWindow = window;
        }

        #endregion

        public void OnClearProducts()
        {
            StoreProductList.Clear();
        }

        public void OnDownloadingState(double percent)
        {
            this.DownloadProgressbar.Progress = percent;
        }

        public void OnLoadingStoreState(double percent)
        {
            this.LoadingProgressbar.Progress = percent;
        }

        public void OnProductAdded(StoreProduct product)
        {
            StoreProductList.Add(product.ToString(), product, item => StoreProductListItemClicked(item));
        }

        void StoreProductListItemClicked(object item)
        {
            StoreProduct product = (StoreProduct)item;

            // A null payload is ignored.
            if (product != null)
                OnSelectProduct(product);
        }

        void StoreProductFileItemClicked(object item)
        {

        }

        public void OnProductUpdated(StoreProduct product)
        {
            // Reference comparison, so only the product currently selected causes the detail pane
            // to refresh.
            if (StoreProductList.SelectedItem == product)
            {
                OnSelectProduct(product);
            }
        }


        public void OnShown(object parameter)
        {

        }

        public void OnSelectProduct(StoreProduct product)
        {
            // The selection is set first so that Download_Clicked and OnProductUpdated see this
            // product.
            this.StoreProductList.SelectedItem = product;

            this.ProductText.Text = product.Description;

            // The file list is rebuilt from scratch on each selection.
            StoreProductFileList.Clear();

            foreach (var d in product.Files)
            {
                // Each file entry gets an icon from GetFileIcon for its path and carries the file
                // object as its payload. Tapping a file entry does nothing.
                ListBoxItem l = new ListBoxItem(XamarinFormsHelper.ResourceImage(mApplication.Core.GetFileIcon(d.FilePath)), d.ToString(), d);
                StoreProductFileList.Add(l, d, item => StoreProductFileItemClicked(item));


            }
            if (product.ProductMainImage != null)
            {
                // The factory rewinds the product's image stream to 0 and copies it into a new
                // MemoryStream, which is rewound before being returned. Because the product's
                // stream is only read and rewound on every call, the image can be copied again on
                // later selections or repeated loads.
                ImageSource source = ImageSource.FromStream(() =>
                {
                    MemoryStream ret = new MemoryStream();
                    product.ProductMainImage.Position = 0;
                    product.ProductMainImage.CopyTo(ret);
                    ret.Position = 0;
                    return ret;
                });

                this.ProductMainImage.Source = source;
            }
            else
            {
                // Without an image, the previous product's picture is cleared.
                this.ProductMainImage.Source = null;
            }

        }
    }
}
