/*
 * Lets the user pick a DSP effect or synthesizer from the sound engine's plugin manager and
 * reports the choice through a callback. Initialize must run before OnShown, because OnShown reads
 * the application to load the list and the default thumbnail. OnShown receives the DSP type and
 * fills the list, leaving out internal plugins. The search box filters that list, and selecting an
 * item shows its name and thumbnail. A click or double click sends the selected plugin to the
 * callback and closes the window, while closing without a choice sends null.
 */
using SoundEngine3.DspPlugins;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using OblaTo.Controls.Sub.Vendors;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZDspFinder.xaml
    /// </summary>
    public partial class ZDspFinder : UserControl, IWindowDspFinder
    {
        private IValraVoApplication mApplication;
        private System.Collections.ObjectModel.ReadOnlyCollection<DspPluginInfo> mAllAvailableDspEffects;
        private StringBuilder mDspInfoBuilder;
        private IWindowBase mWindow;
        private Action<DspPluginInfo> mCallback;
        /// <summary>
        /// Holds the plugin passed to the callback, so that the closing handler can tell a
        /// confirmed choice from a dismissal.
        /// </summary>
        private DspPluginInfo mLastChoosedDsp;

        public DspType DspType
        {
            get;
            private set;
        }

        public string Title
        {
            get
            {
                return DspType == DspType.Effect ? "Find effects" : "Find synthesizers";
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
            // Subscribing here lets a window closed without a choice still notify the caller.
            mWindow.OnClosing += MWindow_OnClosing;
        }

        private void MWindow_OnClosing()
        {
            // Null reaches the callback only when nothing was chosen, so the caller can treat null
            // as a cancelled search.
            if (mLastChoosedDsp == null)
                mCallback(null);
        }

        public ZDspFinder()
        {
            mDspInfoBuilder = new StringBuilder(256);
            InitializeComponent();
        }

        public void OnShown(object parameter)
        {
            // The parameter must be a boxed DspType, or this cast throws.
            DspType = (DspType)parameter;
            RefreshDspList();

            // A null plugin asks the thumbnail provider for its default icon, shown before any
            // item is selected.
            var stream = mApplication.Core.DspThumbnails.GetThumbIcon(null);
            DspImage.Source = BitmapFrame.Create(stream);
        }

        public void RefreshDspList()
        {
            if (DspType == DspType.Effect)
                mAllAvailableDspEffects = mApplication.Core.SoundEngine.DspPluginManager.AvailableDspEffects;
            else
                mAllAvailableDspEffects = mApplication.Core.SoundEngine.DspPluginManager.AvailableDspSynthesizers;
            DspEffectsList.Items.Clear();
            // The full collection stays in mAllAvailableDspEffects, so later searches filter it
            // without asking the plugin manager again.
            foreach (var pluginInfo in mAllAvailableDspEffects)
            {
                if (pluginInfo.IsInternal == false)
                    DspEffectsList.Items.Add(pluginInfo);
            }
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            DspEffectsList.Items.Clear();

            // Both sides are lowercased, so matching is a case-insensitive substring test, and
            // "rev" matches "Reverb". Empty text matches every non-internal plugin and restores
            // the full list.
            var searchText = SearchText.Text.ToLower();

            foreach (var e1 in mAllAvailableDspEffects)
            {
                if (e1.IsInternal == false && e1.Name.ToLower().Contains(searchText))
                {
                    DspEffectsList.Items.Add(e1);
                }
            }
        }

        private void DspEffectsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DspPluginInfo info = (DspPluginInfo)DspEffectsList.SelectedItem;

            UpdateDspInfoLabel(info);
        }

        private void UpdateDspInfoLabel(DspPluginInfo dspInfo)
        {
            // A null entry, as after Items.Clear or a cleared selection, gives an empty label and
            // keeps the previous image. The builder is cleared after each use so that the next
            // call starts empty.
            mDspInfoBuilder.AppendLine(dspInfo == null ? string.Empty : dspInfo.Name);
            mDspInfoBuilder.AppendLine();

            if (dspInfo != null)
            {
                var stream = mApplication.Core.DspThumbnails.GetThumbIcon(dspInfo);
                DspImage.Source = BitmapFrame.Create(stream);
            }
            DspInfo.Text = mDspInfoBuilder.ToString();
            mDspInfoBuilder.Clear();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ChooseDsp();
        }

        private void DspEffectsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ChooseDsp();
        }

        private void ChooseDsp()
        {
            // Without a callback, a click does nothing at all, not even clear the selection.
            if (mCallback != null)
            {
                if (DspEffectsList.SelectedItem != null)
                {
                    mLastChoosedDsp = (DspPluginInfo)DspEffectsList.SelectedItem;
                    mCallback(mLastChoosedDsp);
                    mWindow.Close();
                }
                // Clearing the selection raises SelectionChanged with null, which empties the info
                // label.
                DspEffectsList.SelectedItem = null;
            }
        }

        public void SetSelectedDspCallback(Action<DspPluginInfo> callback)
        {
            mCallback = callback;
        }
    }
}
