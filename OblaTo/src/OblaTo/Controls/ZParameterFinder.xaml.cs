/*
 * Hosts a parameter search window. Search text is forwarded to a WindowParameterFinderController,
 * which sends matching parameter controls back through OnControlAdded, OnControlRemoved and
 * OnControlsCleared to keep the list in step. The controller and the host window are set only in
 * Initialize, so Initialize must run before any search, mouse-up or close event reaches the
 * handlers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using OblaTo.Controls.Sub.Vendors;
using OblaTo.Classes;
using PrireNex_3_WindowsDesktop.Classes;

using RaltaTo;
using RaltaTo.Core;
using RaltaTo.Core.Utils;


using ValraVo;

using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using ValraVo.DspHost;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZParameterFinder.xaml
    /// </summary>
    public partial class ZParameterFinder : UserControl, IWindowParameterFinder
    {
        private IValraVoApplication mApplication;

        private UndoRedoDspPluginInstance mSelectedDsp;

        /// <summary>
        /// Built with this control for both constructor arguments; only its mouse-up event is
        /// subscribed.
        /// </summary>
        private MovableTrackObject mMovable;

        private IWindowBase mWindow;

        /// <summary>
        /// Created in Initialize with this control as its view, so it stays null until then.
        /// </summary>
        private WindowParameterFinderController mController;

        public ZParameterFinder()
        {
            InitializeComponent();

            mMovable = new MovableTrackObject(this, this);
            mMovable.OnMouseUp += mMovable_OnMouseUp;
        }

        /// <summary>
        /// Ends an interaction on the controller's selected effect: its UI adapter gets MouseUp
        /// only when it is an UndoRedoDspPluginInstance, and any other adapter type is ignored.
        /// </summary>
        void mMovable_OnMouseUp(Point arg1, Point arg2, MouseEventArgs arg3)
        {
            var dsp = Controller.SelectedDsp.UIAdapter as UndoRedoDspPluginInstance;
            if (dsp != null)
                dsp.MouseUp();
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change reruns the search with the whole current text; results arrive
            // through the On callbacks, not as a return value.
            Controller.SearchParameters(SearchText.Text);
        }

        private void DspEffectsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pc = (RaltaTo.Core.DspHost.IParameterControl)DspEffectsList.SelectedItem;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the host window that was passed to Initialize.
            mWindow.Close();
        }

        /// <summary>
        /// Always reads as an empty string; assigned values are discarded.
        /// </summary>
        public string Title
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Called by the controller as search results change; the list holds the parameter control
        /// objects themselves.
        /// </summary>
        public void OnControlAdded(RaltaTo.Core.DspHost.IParameterControl control)
        {
            DspEffectsList.Items.Add(control);
        }

        public void OnControlRemoved(RaltaTo.Core.DspHost.IParameterControl control)
        {
            DspEffectsList.Items.Remove(control);
        }

        public void OnControlsCleared()
        {
            DspEffectsList.Items.Clear();
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mController = new WindowParameterFinderController(application, this);

            mApplication = application;
            mWindow = window;
        }

        public void OnShown(object parameter)
        {
        }

        public WindowParameterFinderController Controller
        {
            get { return mController; }
        }
    }
}
