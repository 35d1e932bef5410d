/*
 * Lists the available DSP plugins of one kind, synthesizers or effects, and hands the one the user
 * taps to a caller-supplied callback. Initialize stores the application and host window, and
 * SetSelectedDspCallback stores the callback. OnShown then reads the kind from its parameter, sets
 * the list title and rebuilds the list from the plugin manager. A tap is moved onto the main
 * thread, passed to the callback, and closes the window. mLastDspInfo is reset on each show and
 * stops the same entry from being reported twice in a row.
 */
using System;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using System.Collections.ObjectModel;
using SoundEngine3.DspPlugins;
using ValraVo.WindowsManager.Windows;
using ValraVo;
using ValraVo.WindowsManager;
using Xamarin.Forms;

namespace RaltaTo.Windows
{
    public class ZDspFinder : Grid, IWindowDspFinder
    {
        Action<DspPluginInfo> mCallback;
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        /// <summary>
        /// Set by OnShown. It picks both the Title text and which plugin collection RefreshDspList
        /// reads.
        /// </summary>
        DspType mDspType;
        ReadOnlyCollection<DspPluginInfo> mAllAvailableDspEffects;

        SimpleListBox DspEffectsList;

        public string Title
        {
            // Any kind other than Synthesizer reads as effects.
            get { return mDspType != DspType.Synthesizer ? "Find effects" : "Find synthesizers"; }
        }



        public ZDspFinder()
            : base()
        {
            // The constructor runs before OnShown assigns mDspType, so this switch sees the
            // field's default value. Both supported branches build the same list with an empty
            // title, and OnShown sets the real title later.
            switch (mDspType)
            {
                case DspType.Synthesizer:
                    DspEffectsList = new SimpleListBox(string.Empty);
                    break;
                case DspType.Effect:
                    DspEffectsList = new SimpleListBox(string.Empty);
                    break;
                default:
                    throw new NotSupportedException();
            }

            this.Children.Add(DspEffectsList);
        }



        void cell_Tapped(object command)
        {


            // The callback and the window close run on the UI thread, whatever thread raised the
            // tap.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (mCallback != null)
                {
                    var pci = (DspPluginInfo)command;

                    // A second tap on the same entry is ignored until OnShown resets mLastDspInfo,
                    // so the callback fires once for it and Close is not called again.
                    if (mLastDspInfo != pci)
                    {
                        mCallback(pci);
                        mWindow.Close();
                        mLastDspInfo = pci;
                    }
                }
            });

        }

        /// <summary>
        /// Needs mApplication from Initialize and mDspType from OnShown, because it reads the
        /// plugin manager collection that matches the current kind.
        /// </summary>
        public void RefreshDspList()
        {
            if (mDspType == DspType.Effect)
            {
                mAllAvailableDspEffects = mApplication.Core.SoundEngine.DspPluginManager.AvailableDspEffects;
            }
            else
            {
                mAllAvailableDspEffects = mApplication.Core.SoundEngine.DspPluginManager.AvailableDspSynthesizers;
            }



            // Clearing first keeps repeated shows from stacking duplicate entries.
            DspEffectsList.Clear();

            foreach (var dsp in mAllAvailableDspEffects)
            {
                // Internal plugins are skipped. Each listed entry carries its DspPluginInfo as the
                // command that cell_Tapped receives.
                if (!dsp.IsInternal)
                {
                    DspEffectsList.Add(dsp.Name, dsp, cell_Tapped);
                }
            }
        }

        public void SetSelectedDspCallback(Action<DspPluginInfo> callback)
        {
            this.mCallback = callback;
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            this.mApplication = application;
            this.mWindow = window;
        }

        DspPluginInfo mLastDspInfo;

        public void OnShown(object parameter)
        {
            // The parameter must be a boxed DspType. A null parameter throws on unboxing, and
            // kinds other than the two handled below throw NotSupportedException.
            mDspType = (DspType)parameter;

            switch (mDspType)
            {
                case DspType.Synthesizer:
                    DspEffectsList.Title = "Select a synthesizer from the list.";
                    break;
                case DspType.Effect:
                    DspEffectsList.Title = "Select an effect from the list.";
                    break;
                default:
                    throw new NotSupportedException();
            }

            RefreshDspList();

            // Reset after the refresh so the first tap in this showing always reaches the
            // callback.
            mLastDspInfo = null;
        }
    }
}
