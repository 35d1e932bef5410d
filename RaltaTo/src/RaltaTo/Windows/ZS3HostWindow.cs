/*
 * Hosts a DSP plugin's editor. A multitouch graphics display fills the left column, and a 60-unit
 * right column holds buttons for program search, parameter search, creating an animation, undo and
 * redo. OnShown takes the plugin instance and, when its UI adapter is a GuiDspPlugin, opens the
 * editor on this window. The window's closing event then opens it with null. Each button handler
 * depends on fields set by Initialize or OnShown, so both must run before the buttons are used.
 */
using System;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.DspPlugins;
using SoundEngine3.DspPlugins;
using ValraVo.Storage;
using SharpDepend;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using RaltaTo.Wrappers.Elements;
using Xamarin.Forms;
using ValraVo.DspHost;
using static SharpDepend.Manager;

namespace RaltaTo.Windows
{
    class ZS3HostWindow : Grid, IZS3HostWindow
    {
        IValraVoApplication mApplication;
        BaseDspPluginInstance mDspPluginInstance;
        GuiDspPlugin mGuiDspPlugin;
        IWindowBase mWindow;
        IGraphicsDisplay mView;
        /// <summary>
        /// The display is created once in the constructor and kept for the window's whole life, and
        /// the editor reaches it through this window.
        /// </summary>
        public IGraphicsDisplay GraphicsDisplay
        {
            get
            {
                return mView;
            }
        }
        public ZS3HostWindow()
        {
#pragma warning disable 618
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(60) });
#pragma warning restore 618

            // The display must also be a Xamarin.Forms View, because the casts below, which add it
            // to the grid, throw otherwise.
            mView = GraphicsDisplayManager.CreateGraphicsDisplay();
            GraphicsDisplayManager.AddMultitouch(mView);
            View child = (View)mView;
            child.HorizontalOptions = LayoutOptions.FillAndExpand;
            child.VerticalOptions = LayoutOptions.FillAndExpand;
            Children.Add((View)mView);
            StackLayout buttonsStackLayout = new StackLayout();
            buttonsStackLayout.Orientation = StackOrientation.Vertical;
            SetColumn(buttonsStackLayout, 1);
            Children.Add(buttonsStackLayout);

            ZButton toolsButton = new ZButton();
            toolsButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/tools.png");
            toolsButton.Clicked += programButton_Clicked;
            toolsButton.SetXHeight(60);
            buttonsStackLayout.Children.Add(toolsButton);

            ZButton settingsButton = new ZButton();
            settingsButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_ham_preference.png");
            settingsButton.Clicked += parameterButton_Clicked;
            settingsButton.SetXHeight(60);
            buttonsStackLayout.Children.Add(settingsButton);

            ZButton createAnimationButton = new ZButton();
            createAnimationButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_ham_create_animation.png");
            createAnimationButton.Clicked += CreateAnimationFromLast_Clicked;
            createAnimationButton.SetXHeight(60);
            buttonsStackLayout.Children.Add(createAnimationButton);

            ZButton undoButton = new ZButton();
            undoButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/undo.png");
            undoButton.Clicked += undoButton_Clicked;
            undoButton.SetXHeight(60);
            buttonsStackLayout.Children.Add(undoButton);

            ZButton redoButton = new ZButton();
            redoButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/redo.png");
            redoButton.Clicked += redoButton_Clicked;
            redoButton.SetXHeight(60);
            buttonsStackLayout.Children.Add(redoButton);
        }

        private void CreateAnimationFromLast_Clicked(object sender, EventArgs e)
        {
            // The passed action first shows the track area page on the host and then closes this
            // window. When it runs is up to ZSController.
            mApplication.Core.ZSController.CreateAnimationFromLastParameter(() =>
            {
                mApplication.HostWindow.ShowPage<ValraVo.ApplicationInterface.ITrackAreaInterface>();
                mWindow.Close();
            });
        }

        /// <summary>
        /// Both search buttons pass the instance stored by OnShown to ZSController, so they need
        /// OnShown to have run first.
        /// </summary>
        private void programButton_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.ShowFindProgramWindow(mDspPluginInstance);
        }
        
        private void parameterButton_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.ShowFindParameterWindow(mDspPluginInstance);
        }
        /// <summary>
        /// Undo and redo need the plugin's UI adapter to be an UndoRedoDspPluginInstance; any other
        /// adapter makes the cast throw. A DSP with no editor has no history, so they do nothing.
        /// </summary>
        private void undoButton_Clicked(object sender, EventArgs e)
        {
            ((UndoRedoDspPluginInstance)mGuiDspPlugin)?.UndoRedo.Undo();
        }
        private void redoButton_Clicked(object sender, EventArgs e)
        {
            ((UndoRedoDspPluginInstance)mGuiDspPlugin)?.UndoRedo.Redo();
        }

        public string Title
        {
            get;
            set;
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
            // Each call to Initialize subscribes again, so calling it twice would run the closing
            // handler twice.
            mWindow.OnClosing += mWindow_OnClosing;
        }

        /// <summary>
        /// The parameter must be a BaseDspPluginInstance. Where its UIAdapter is a GuiDspPlugin, the
        /// editor then draws into this window until it closes; a DSP with no editor shows only the
        /// buttons.
        /// </summary>
        public void OnShown(object parameter)
        {
            mDspPluginInstance = (BaseDspPluginInstance)parameter;
            // The as cast gives null for any adapter that is not a GuiDspPlugin, and the
            // null-conditional calls here and in mWindow_OnClosing then do nothing.
            mGuiDspPlugin = mDspPluginInstance.UIAdapter as GuiDspPlugin;
            mGuiDspPlugin?.EditorOpen(this);
        }

        /// <summary>
        /// Runs from the window's OnClosing event hooked in Initialize, and acts on the adapter
        /// from the most recent OnShown.
        /// </summary>
        private void mWindow_OnClosing()
        {
            mGuiDspPlugin?.EditorOpen(null);
        }
    }
}
