/*
 * Store window that is told when products are added, cleared, selected or updated, and given
 * download and loading percentages.
 */
using ValraVo.Network.WebServices;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowStoreBrowser : IWindowContent
    {
        void OnProductAdded(StoreProduct product);
        void OnClearProducts();
        void OnSelectProduct(StoreProduct product);
        void OnProductUpdated(StoreProduct product);
        void OnDownloadingState(double percent);
        void OnLoadingStoreState(double percent);
    }
}
