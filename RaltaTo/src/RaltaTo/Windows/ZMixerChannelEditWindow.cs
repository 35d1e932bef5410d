/*
 * Edits one mixer channel: a name entry and a color picker send every change through the
 * application's ZSController, and a list box mirrors the channel's effect chain. OnShown binds the
 * MixerChannel passed as parameter and loads its name and color. The OnColorChanged and OnEffect*
 * callbacks keep the picker, mMappedEffects (effect to row control) and the list box in step. Row
 * controls are taken from XamarinObjectPools and returned there. On Windows, rows taken out by
 * WinRT_UIClear are parked in mWinRT_UIElements and re-added by WinRT_UIRefresh on the next show
 * or effect addition.
 */
using SharpDepend.Datatypes;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using RaltaTo.Controls.Sub;
using ValraVo;
using ValraVo.VisualComponents;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using Color = SharpDepend.Datatypes.Color;

namespace RaltaTo.Windows
{
    class ZMixerChannelEditWindow : Grid, IWindowMixerChannelEditWindow
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;

        ZButton mAdd = new ZButton();
        ListBox mPatterns = new ListBox("Effects");

        MixerChannel mMixerChannel;
        /// <summary>
        /// Holds one row control per effect instance. OnEffectIndexChanged and OnEffectRemoved look
        /// rows up with the indexer, so an effect must have come through OnEffectAdded first or
        /// they throw KeyNotFoundException; adding the same effect twice throws from
        /// Dictionary.Add.
        /// </summary>
        Dictionary<BaseDspPluginInstance, ZMixerChannelEffect> mMappedEffects = new Dictionary<BaseDspPluginInstance, ZMixerChannelEffect>();

        internal ZEntry TrackName = new ZEntry();
        internal ColorPickerComponent TrackColor = new ColorPickerComponent();

        /// <summary>
        /// Last size handled by OnSizeAllocated; both start at 0.
        /// </summary>
        double mLastWidth, mLastHeight;

        public string Title
        {
            get
            {
                return "Mixer channel";
            }
        }
        
        /// <summary>
        /// True while rows sit in mWinRT_UIElements waiting to be re-added; OnShown and
        /// OnEffectAdded check it together with the Windows platform.
        /// </summary>
        bool mWinRT_NeedUIElementRefresh = false;
        List<ZMixerChannelEffect> mWinRT_UIElements = new List<ZMixerChannelEffect>();

        public MixerChannel MixerChannel
        {
            get
            {
                return mMixerChannel;
            }
            // Moving to a different channel drops parked rows and any pending refresh; setting the
            // same channel keeps them. OnShown writes mMixerChannel directly, so it does not clear
            // them.
            set
            {
                if (mMixerChannel != value)
                {
                    mWinRT_UIElements.Clear();
                    mWinRT_NeedUIElementRefresh = false;

                    mMixerChannel = value;
                }
            }
        }

        /// <summary>
        /// Must run before OnShown and before any handler fires, since every ZSController call goes
        /// through mApplication. SetLayout(10, 1) picks the wide layout (10 &gt; 1) until
        /// OnSizeAllocated supplies the real size.
        /// </summary>
        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;

            mWindow = window;
            mWindow.OnClosing += MWindow_OnClosing;

            TrackName.TextChanged += PatternName_TextChanged;
            XExt.SetXHeight(TrackName, 60);
            Children.Add(TrackName);

            TrackColor.ColorChanged += PatternColor_OnColorChanged;
            Children.Add((View)TrackColor.Display);

            mAdd.ZBackgroundColor = GlobalColors.GreenButtonColor;
            mAdd.Text = "Add effect";
            mAdd.Clicked += AddEffect_Clicked;
            XExt.SetXHeight(mAdd, 60);
            Children.Add(mAdd);

            Children.Add(mPatterns);

            SetLayout(10, 1);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // The layout is rebuilt only when both dimensions differ from the last ones; e.g.
            // 800x600 after 800x400 keeps the current layout because the width matched.
            if (mLastWidth != width && mLastHeight != height)
            {
                mLastWidth = width;
                mLastHeight = height;

                SetLayout(width, height);
            }

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Clears and rebuilds the row and column definitions on each call, so nothing from the
        /// other orientation is left behind.
        /// </summary>
        private void SetLayout(double widthConstraint, double heightConstraint)
        {
            // Wider than tall: a fixed XSize(60) row holds the name (left) and the Add button
            // (right), and the remaining row holds the color picker and the effects list, split
            // 30/70 star, i.e. 30% and 70% of the width.
            if (widthConstraint > heightConstraint)
            {
                RowDefinitions.Clear();
                ColumnDefinitions.Clear();

                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(XExt.XSize(60))
                });
                RowDefinitions.Add(new RowDefinition());

                ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(30, GridUnitType.Star)
                });
                ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(70, GridUnitType.Star)
                });

                SetRow((View)TrackName, 0);
                SetColumn((View)TrackName, 0);

                SetRow((View)TrackColor.Display, 1);
                SetColumn((View)TrackColor.Display, 0);

                SetRow((View)mAdd, 0);
                SetColumn((View)mAdd, 1);

                SetRow((View)mPatterns, 1);
                SetColumn((View)mPatterns, 1);
            }
            else
            {
                // Otherwise one column stacks name, color picker, button and list in fixed 60, 90
                // and 60 rows, with a star row for the list.
                RowDefinitions.Clear();
                ColumnDefinitions.Clear();

                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(XExt.XSize(60))
                });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(XExt.XSize(90))
                });
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(XExt.XSize(60))
                });
                RowDefinitions.Add(new RowDefinition());

                SetRow((View)TrackName, 0);
                SetColumn((View)TrackName, 0);

                SetRow((View)TrackColor.Display, 1);
                SetColumn((View)TrackColor.Display, 0);

                SetRow((View)mAdd, 2);
                SetColumn((View)mAdd, 0);

                SetRow((View)mPatterns, 3);
                SetColumn((View)mPatterns, 0);
            }

            // On Android the color picker is invalidated after its cell has been reassigned.
            if (Device.OS == TargetPlatform.Android)
            {
                TrackColor.Invalidate();
            }
        }

        /// <summary>
        /// Takes every mapped row out of the list box without returning it to the pool, parks it,
        /// and flags that WinRT_UIRefresh must put the same controls back.
        /// </summary>
        void WinRT_UIClear()
        {
            foreach (var patternControl in mMappedEffects.Values)
            {
                mPatterns.Remove(patternControl);
                mWinRT_UIElements.Add(patternControl);
            }
            mWinRT_NeedUIElementRefresh = true;
        }

        /// <summary>
        /// Re-adds parked rows in parking order with a no-op selection callback, then empties the
        /// parking list and clears the flag.
        /// </summary>
        void WinRT_UIRefresh()
        {
            foreach (var patternControl in mWinRT_UIElements)
            {
                mPatterns.Add(patternControl, patternControl, (e) => { });
            }

            mWinRT_UIElements.Clear();

            mWinRT_NeedUIElementRefresh = false;
        }

        /// <summary>
        /// Rows appear only when OnEffectAdded is called; this click only asks the controller to
        /// show the add-effect UI for the bound channel.
        /// </summary>
        void AddEffect_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.ShowAddEffect(mMixerChannel);
        }

        void PatternColor_OnColorChanged(Color newColor)
        {
            mApplication.Core.ZSController.ChangeMixerChannelColor(mMixerChannel, newColor);
        }

        /// <summary>
        /// Every text change is sent as a rename. If ChangeMixerChannelName throws, the text turns
        /// red, and the next accepted value turns it white again.
        /// </summary>
        void PatternName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mApplication != null)
            {
                try
                {
                    mApplication.Core.ZSController.ChangeMixerChannelName(mMixerChannel, e.NewTextValue);
                    TrackName.TextColor = Xamarin.Forms.Color.White;
                }
                catch (Exception)
                {
                    TrackName.TextColor = Xamarin.Forms.Color.Red;
                }
            }
        }

        public void OnColorChanged(Color color)
        {
            TrackColor.CurrentColor = color;
        }

        /// <summary>
        /// parameter must be a MixerChannel, or the cast throws. Setting TrackName.Text raises
        /// TextChanged when it differs from the current text, which sends the name back through
        /// ChangeMixerChannelName. The picker is re-enabled here because closing disables it.
        /// </summary>
        public void OnShown(object parameter)
        {
            mMixerChannel = (MixerChannel)parameter;

            TrackName.Text = mMixerChannel.Name;

            TrackColor.Enabled = true;
            Color currentTrackColor = new Color(mMixerChannel.Color);
            TrackColor.CurrentColor = currentTrackColor;

            // Parked rows are restored only on Windows.
            if (mWinRT_NeedUIElementRefresh && Device.OS == TargetPlatform.Windows)
            {
                WinRT_UIRefresh();
            }
        }

        void MWindow_OnClosing()
        {
            TrackColor.Enabled = false;
        }

        /// <summary>
        /// Parked rows are restored first, so the new row follows them. Then a pooled control is
        /// bound to this channel and effect, sized to XSize(60), mapped and appended at the end,
        /// not at the effect's index.
        /// </summary>
        public void OnEffectAdded(BaseDspPluginInstance effect)
        {
            if (mWinRT_NeedUIElementRefresh && Device.OS == TargetPlatform.Windows)
            {
                WinRT_UIRefresh();
            }

            var newMixerChannelEffectControl = XamarinObjectPools.ZMixerChannelEffects.GetObject();

            newMixerChannelEffectControl.Initialize(mApplication, mMixerChannel, effect);
            newMixerChannelEffectControl.HeightRequest = XExt.XSize(60);

            mMappedEffects.Add(effect, newMixerChannelEffectControl);

            mPatterns.Add(newMixerChannelEffectControl, newMixerChannelEffectControl, (e) => 
            { 
            });
        }

        /// <summary>
        /// Removes the row and reinserts it at the effect's current index in the channel, so list
        /// order follows the chain; e.g. with three rows and the effect now at index 2, removal
        /// leaves two rows and Insert(2) appends it.
        /// </summary>
        public void OnEffectIndexChanged(BaseDspPluginInstance effect)
        {
            var effectControl = mMappedEffects[effect];
            mPatterns.Remove(effectControl);

            int newIndex = mMixerChannel.Effects.IndexOf(effect);
            mPatterns.Insert(newIndex, effectControl, effectControl, (e) =>
            {
            });
        }

        /// <summary>
        /// The control is unmapped and taken out of the list and the parking list before it goes
        /// back to the pool, so this window no longer refers to it when it is reused.
        /// </summary>
        public void OnEffectRemoved(BaseDspPluginInstance effect)
        {
            var effectControl = mMappedEffects[effect];
            mMappedEffects.Remove(effect);

            mPatterns.Remove(effectControl);
            mWinRT_UIElements.Remove(effectControl);
            XamarinObjectPools.ZMixerChannelEffects.ReleaseObject(effectControl);
        }

        /// <summary>
        /// Returns every mapped control to the pool, then empties the list box, the map and the
        /// parking list.
        /// </summary>
        public void OnClearEffects()
        {
            foreach (var effectControl in mMappedEffects.Values)
            {
                XamarinObjectPools.ZMixerChannelEffects.ReleaseObject(effectControl);
            }

            mPatterns.Clear();

            mMappedEffects.Clear();
            mWinRT_UIElements.Clear();
        }
    }
}
