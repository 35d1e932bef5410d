/*
 * Edits one mixer channel's name, color and effect chain. Initialize must run before a channel is
 * shown, because OnShown writes into the color picker that Initialize creates. Edits made here
 * (name, color, add, reorder, remove) are sent to ZSController and never change the list box
 * directly. The list is changed only by the On* effect callbacks and by OnShown, which fill it
 * from the channel's Effects.
 */
using SharpDepend.Datatypes;
using SoundEngine3.AudioContent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValraVo;
using ValraVo.VisualComponents;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaktionslogik für ZMixerChannelEditWindow.xaml
    /// </summary>
    public partial class ZMixerChannelEditWindow : UserControl, IWindowMixerChannelEditWindow
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;

        /// <summary>
        /// The channel being edited, set by OnShown. Each controller call from this window passes
        /// it.
        /// </summary>
        MixerChannel mMixerChannel;
        ColorPickerComponent mColorPicker;

        public ZMixerChannelEditWindow()
        {
            InitializeComponent();
        }

        #region IWindowMixerChannelEditWindow

        public string Title
        {
            get
            {
                return "Mixer channel";
            }
        }

        /// <summary>
        /// Setting this property runs the whole OnShown refresh, so the value must be a non-null
        /// MixerChannel.
        /// </summary>
        public MixerChannel MixerChannel
        {
            get
            {
                return mMixerChannel;
            }
            set
            {
                mMixerChannel = value;
                OnShown(value);
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;

            // The picker is created once per window, and its Display is placed inside the
            // ColorEdit host so that it appears in the layout.
            mColorPicker = mApplication.Core.VisualComponents.CreateColorPicker();
            mColorPicker.ColorChanged += ColorPicker_ColorChanged;

            ColorEdit.Content = mColorPicker.Display as UIElement;
        }
        
        /// <summary>
        /// Forwards every picker change for the current channel to the controller.
        /// </summary>
        private void ColorPicker_ColorChanged(SharpDepend.Datatypes.Color color)
        {
            mApplication.Core.ZSController.ChangeMixerChannelColor(mMixerChannel, color);
        }

        public void OnEffectAdded(SoundEngine3.DspPlugins.BaseDspPluginInstance effect)
        {
            // Adds the effect at the end of the list, which matches an effect appended to the
            // channel.
            Effects.Items.Add(effect);
        }

        public void OnEffectIndexChanged(SoundEngine3.DspPlugins.BaseDspPluginInstance effect)
        {
            // Rebuilt from the channel so a moved effect appears once, at its new position.
            Effects.Items.Clear();
            // Refills the list from the channel's current order. For example, moving the second of
            // three effects up gives the order B, A, C.
            foreach (var i in mMixerChannel.Effects)
            {
                Effects.Items.Add(i);
            }
        }

        public void OnEffectRemoved(SoundEngine3.DspPlugins.BaseDspPluginInstance effect)
        {
            Effects.Items.Remove(effect);
        }

        public void OnClearEffects()
        {
            Effects.Items.Clear();
        }

        #endregion

        public void OnShown(object parameter)
        {
            // Stores the channel before filling the fields, because the handlers below read
            // mMixerChannel.
            mMixerChannel = (MixerChannel)parameter;
            // Setting Text raises Name_TextChanged when the value differs, which sends the same
            // name back to the controller.
            Name.Text = mMixerChannel.Name;
            var c = new SharpDepend.Datatypes.Color(mMixerChannel.Color);
            mColorPicker.CurrentColor = c;

            // Clears the list first so that effects from a channel shown earlier do not stay in
            // it.
            Effects.Items.Clear();
            
            foreach (var i in mMixerChannel.Effects)
            {
                Effects.Items.Add(i);
            }
        }

        private void Up_Clicked(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, and "as" gives null for any other
            // item type, so the move is skipped in both cases.
            var i = Effects.SelectedItem as SoundEngine3.DspPlugins.BaseDspPluginInstance;

            if (i != null)
            {
                mApplication.Core.ZSController.MoveEffectIndexUp(mMixerChannel, i);
            }
        }

        private void Down_Clicked(object sender, RoutedEventArgs e)
        {
            var i = Effects.SelectedItem as SoundEngine3.DspPlugins.BaseDspPluginInstance;
            
            if (i != null)
            {
                mApplication.Core.ZSController.MoveEffectIndexDown(mMixerChannel, i);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowAddEffect(mMixerChannel);
        }

        private void Remove_Clicked(object sender, RoutedEventArgs e)
        {
            var i = Effects.SelectedItem as SoundEngine3.DspPlugins.BaseDspPluginInstance;

            if(i!=null)
            {
                // Asks the controller to delete the selected effect. The list drops it only when
                // OnEffectRemoved is called.
                mApplication.Core.ZSController.DeleteEffect(mMixerChannel, i, false);
            }
        }

        private void Effects_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var i = Effects.SelectedItem as SoundEngine3.DspPlugins.BaseDspPluginInstance;

            if (i != null)
            {
                // A double-click on a selected effect opens that effect's DSP window.
                mApplication.Core.ZSController.ShowDspWindow(i);
            }
        }

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sends every keystroke's text as the new name. Nothing here rejects or validates it.
            mApplication.Core.ZSController.ChangeMixerChannelName(mMixerChannel, Name.Text);
        }
    }
}
