/*
 * Hosts a DSP plugin's editor inside a WPF control that is placed in a tool window. The
 * constructor creates a graphics display as the render target, wraps the control in a tool window
 * and hooks that window's load, close and hiding events. On load the window is sized from the
 * editor's rect and the editor is opened onto this control. Hiding and Close detach the editor by
 * passing null, and Show attaches it again. The buttons forward to the controller's program and
 * parameter finders and to the plugin's undo/redo history.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SoundEngine3.DspPlugins;
using ValraVo;
using ValraVo.DspHost;
using ValraVo.DspPlugins;
using SharpDepend;
using SharpDepend.Datatypes;
using OblaTo.Windows;

namespace PrireNex_3_WindowsDesktop.Windows
{
    public partial class ZS3HostWindow : UserControl, IGuiDspPluginHostWindow
    {
        private IValraVoApplication mApplication;
        private IGraphicsDisplay mView;
        private UndoRedoDspPluginInstance mDspUIPluginInstance;
        private BaseDspPluginInstance mDspPluginInstance;
        private ZWindow mWindow;

        public Window ParentWindow { get; private set; }
        public GuiDspPlugin PluginContext { get; private set; }
        public event Action Closed;

        public ZS3HostWindow(IValraVoApplication application, BaseDspPluginInstance dspPluginInstance)
        {
            InitializeComponent();

            mDspPluginInstance = dspPluginInstance;
            var adapter = dspPluginInstance.UIAdapter;
            // EditorOpen, EditorGetRect and EditorResizeable are all called through this
            // GuiDspPlugin view of the plugin's UI adapter.
            PluginContext = adapter as GuiDspPlugin;

            mView = Manager.GraphicsDisplayManager.CreateGraphicsDisplay();
            Manager.GraphicsDisplayManager.AddMultitouch(mView);
            // The GraphicsDisplay property returns this same display instance.
            RenderTarget.Content = mView;

            // The tool window takes the plugin's name as its title and this control as its
            // content, and it is tied to the application's host window.
            mWindow = OblaTo.Classes.WindowFactory.GetToolWindow(dspPluginInstance.Name, this, application.HostWindow);
            ParentWindow = mWindow;

            mApplication = application;
            mDspUIPluginInstance = PluginContext;

            // Sizing and the first EditorOpen wait for this Loaded handler and do not run in the
            // constructor.
            mWindow.Loaded += HostWindow_Loaded;
            mWindow.Closed += VstHostWindow_Closed;
            mWindow.OnHiding +=new System.Action(window_OnHiding);
        }

        /// <summary>
        /// Passing null detaches the editor while the window is hidden, and Show attaches it again.
        /// </summary>
        void window_OnHiding()
        {
            PluginContext.EditorOpen(null);
        }

        /// <summary>
        /// Relays the tool window's Closed event to this control's own Closed subscribers.
        /// </summary>
        private void VstHostWindow_Closed(object sender, EventArgs e)
        {
            if (Closed != null)
                Closed();
        }

        private void HostWindow_Loaded(object sender, RoutedEventArgs e)
        {
            double dpiScale = mApplication.GetDPIScale();

            // A resizeable editor sizes the window itself by hand. Otherwise the window cannot be
            // resized, and the control takes the editor's size instead.
            if (PluginContext.EditorResizeable)
            {
                ParentWindow.SizeToContent = SizeToContent.Manual;

                Vector4 rect = new Vector4();
                if (PluginContext.EditorGetRect(out rect))
                {
                    // Example: an editor rect of 600 by 400 gives a window of 620 by 400.
                    ParentWindow.Width = rect.Width + 20;
                    ParentWindow.Height = rect.Height;
                }
            }
            else
            {
                mWindow.ResizeMode = ResizeMode.NoResize;

                Vector4 rect = new Vector4();
                if (PluginContext.EditorGetRect(out rect))
                {
                    // For the same 600 by 400 rect, the control, not the window, becomes 620 by
                    // 400.
                    Width = rect.Width + 20;
                    Height = rect.Height;
                }
            }

            // The editor opens onto this control only after the sizing above.
            PluginContext.EditorOpen(this);
        }

        public void Show()
        {
            ParentWindow.Show();
            PluginContext.EditorOpen(this);
        }

        /// <summary>
        /// The editor is detached before the window closes, and closing the window raises Closed
        /// through VstHostWindow_Closed.
        /// </summary>
        public void Close()
        {
            PluginContext.EditorOpen(null);
            ParentWindow.Close();
        }

        private void PresetsButton_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowFindProgramWindow(mDspPluginInstance);
        }

        private void ParametersButton_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowFindParameterWindow(mDspPluginInstance);
        }

        /// <summary>
        /// Undo and Redo act on the history of the same instance that PluginContext refers to.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            mDspUIPluginInstance.UndoRedo.Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            mDspUIPluginInstance.UndoRedo.Redo();
        }

        public IGraphicsDisplay GraphicsDisplay
        {
            get { return mView; }
        }
    }

    /// <summary>
    /// Adds nothing to the base class and passes the same arguments to its constructor.
    /// </summary>
    internal class BajsKorb : ZS3HostWindow
    {
        public BajsKorb(IValraVoApplication application, BaseDspPluginInstance dspPluginInstance)
            : base(application, dspPluginInstance)
        {
        }
    }
}
