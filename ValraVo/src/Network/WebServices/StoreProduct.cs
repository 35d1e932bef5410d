/*
 * Holds one store product built from a parsed web-service node, together with its list of files
 * and its main image. Parse builds a product and starts the image download through
 * StoreBrowser.DownloadFile. When the download finishes, DownloadCompleted stores the stream and
 * raises OnProductImageUpdated. Any failure while parsing turns the product into null, so the
 * caller skips it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ImageTools.IO.Jpeg;
using ImageTools;
using ValraVo.Utils;
using SharpDepend.Storage;

namespace ValraVo.Network.WebServices
{
    public class StoreProduct
    {
        public event EventHandler OnProductImageUpdated;
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public string DownloadZip { get; set; }
        public List<StoreFile> Files{ get; set; }

        /// <summary>
        /// Exact decimal comparison, so a price of 0.00 also counts as free.
        /// </summary>
        public bool IsFree { get { return Price == 0.0M; } }

        public Stream ProductMainImage { get; set; }
        public string ProductMainImageUrl { get; set; }
        
        public StoreProduct()
        {
            Files = new List<StoreFile>();
        }

        private void SetMainImage(StoreBrowser manager, string url)
        {
            this.ProductMainImageUrl = url;
            // Starts an asynchronous download; the image arrives later through DownloadCompleted,
            // and only if the response has a Content-Disposition header.
            manager.DownloadFile(url, DownloadCompleted);
        }

        private void DownloadCompleted(Stream stream, string contentType)
        {
            this.ProductMainImage = stream;
            // The stream is rewound to position 0 before subscribers read it.
            this.ProductMainImage.Position = 0;

            if (OnProductImageUpdated != null) OnProductImageUpdated(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return Name;
        }

        public static StoreProduct Parse(StoreBrowser manager, CustomNode data)
        {
            try
            {
                // Any node not named Product gives null rather than an exception.
                if (data.Name.Equals("Product"))
                {
                    StoreProduct product = new StoreProduct();
                    product.Id = data.GetPropertyValue<int>("Id");
                    product.Name = data.GetPropertyValue("Name");
                    product.Description = data.GetPropertyValue("Description");
                    product.Price = data.GetPropertyValue<decimal>("Price");
                    product.DownloadZip = data.GetPropertyValue("DownloadZip");
                    // The image URL is relative and is appended to WebPage. The download starts
                    // here, before AddProduct subscribes to the image event.
                    if (data.GetPropertyValue("MainImageUrl") != null) product.SetMainImage(manager, PrireNexAccountManager.WebPage + data.GetPropertyValue("MainImageUrl"));

                    // If there is no Files node, or a numeric property fails to parse, the
                    // exception is caught below and the whole product is dropped.
                    foreach (CustomNode file in data.Get("Files").Nodes)
                    {
                        StoreFile storeFile = new StoreFile();
                        storeFile.FilePath = file.Name;
                        storeFile.Download = file.GetPropertyValue("Download");
                        product.Files.Add(storeFile);
                    }

                    return product;
                }
                return null;
            }
            catch (Exception)
            {
                // Currently ignores the product.
                return null;
            }
        }
    }
}
