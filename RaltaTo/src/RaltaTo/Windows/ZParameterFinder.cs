/*
 * Lets the user search DSP parameters, with a text entry in a 60-unit top row and a parameter list
 * filling the rest of the grid. Each text change goes to a WindowParameterFinderController. The
 * OnControlAdded, OnControlRemoved and OnControlsCleared methods change the list's rows, and
 * OnCreateParameterControl builds an item for each kind of parameter control. Initialize must run
 * before the entry's text changes, because it creates the controller that the TextChanged handler
 * and the Controller property use, and it stores the application that new items need.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using ValraVo;
using ValraVo.DspHost;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using RaltaTo.Core.DspHost;
using RaltaTo.Classes.Primitives;
using RaltaTo.Controls.Sub.ListItems;
using RaltaTo.Classes;
using RaltaTo.Core.Utils;
using Xamarin.Forms;

namespace RaltaTo.Windows
{
    class ZParameterFinder : Grid, IWindowParameterFinder
    {
        IValraVoApplication mApplication;
        UndoRedoDspPluginInstance mSelectedDsp;
        IWindowBase mWindow;
        WindowParameterFinderController mController;
        internal ZEntry SearchText;
        internal SimpleListBox DspEffectsList;

        public ZParameterFinder()
        {
            InitializeComponent();
        }
        void InitializeComponent()
        {
            RowDefinitions.Add(new RowDefinition() { Height = XExt.XSize(60) });
            RowDefinitions.Add(new RowDefinition());
            SearchText = new ZEntry();
            SearchText.TextChanged += SearchText_TextChanged;
            Children.Add(SearchText);
#pragma warning disable 618
            DspEffectsList = new SimpleListBox("Parameters");
#pragma warning restore 618
            SetRow(DspEffectsList, 1);
            Children.Add(DspEffectsList);
        }
        #region WindowsEvents

        private void mMovable_OnMouseUp(Point arg1, Point arg2, EventArgs arg3)
        {
            (Controller.SelectedDsp.UIAdapter as UndoRedoDspPluginInstance).MouseUp();
        }

        #endregion

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This runs on every change, including the clear done in OnShown, and it always passes
            // the entry's whole text rather than only the change.
            Controller.SearchParameters(SearchText.Text);
        }

        private void DspEffectsList_SelectionChanged(object item)
        {
            IParameterControl selectedItem = (IParameterControl)item;
        }

        #region Interface implementations
        public string Title
        {
            get;
            set;
        }

        #region IWindowParameter

        /// <summary>
        /// Each new item gets mApplication, stored by Initialize, not the application argument, so
        /// Initialize must come first. Plain listbox items are made editable. Any other control
        /// kind throws NotSupportedException carrying the kind's name.
        /// </summary>
        public IParameterControl OnCreateParameterControl(ParameterControl parameterControl, ParameterProperties parameter, IValraVoApplication application)
        {
            switch (parameterControl)
            {
                case ParameterControl.ParameterFileListboxItem:
                    return new ParameterFileListboxItem(parameter, mApplication);
                case ParameterControl.ParameterListboxItem:
                    return new ParameterListboxItem(mApplication, parameter
                        , new ParameterListboxItemDescription()
                        {
                            Editable = true
                        });
                default:
                    throw new NotSupportedException(parameterControl.ToString());
            }
        }
        #endregion
        #region IContentWindow
        /// <summary>
        /// The controller is created here, so any search before this call would find Controller
        /// null.
        /// </summary>
        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mController = new WindowParameterFinderController(application, this);
            mApplication = application;
            mWindow = window;
        }

        public void OnShown(object parameter)
        {
            // Each showing starts with an empty search. If the entry still held text, this raises
            // TextChanged and searches for the empty string.
            SearchText.Text = string.Empty;
        }

        #endregion
        public void OnControlAdded(IParameterControl control)
        {
            // The control serves as both the shown view and the item value, and selecting it calls
            // DspEffectsList_SelectionChanged. A control that is not a View reaches the list as
            // null.
            DspEffectsList.Add(control as View, control, DspEffectsList_SelectionChanged);
        }
        public void OnControlRemoved(IParameterControl control)
        {
            DspEffectsList.Remove(control as View);
        }
        public void OnControlsCleared()
        {
            DspEffectsList.Clear();
        }
        #endregion
        public WindowParameterFinderController Controller
        {
            get
            {
                return mController;
            }
        }
    }
}
