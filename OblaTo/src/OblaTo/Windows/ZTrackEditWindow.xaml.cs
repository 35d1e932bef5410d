/*
 * Edits a track's name and color. Initialize creates the color picker and places it in ColorEdit.
 * OnShown then takes the Track and loads its name and color into the controls. Renames and picker
 * changes go to ZSController, and OnColorChanged updates the picker when the color changes
 * elsewhere.
 */
using SharpDepend.Datatypes;
using SoundEngine3.AudioContent;
using SoundEngine3.SequenceContent;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValraVo;
using ValraVo.VisualComponents;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaktionslogik für ZTrackEditWindow.xaml
    /// </summary>
    public partial class ZTrackEditWindow : UserControl, IWindowTrackEditMeta
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        
        Track mTrack;

        SolidColorBrush mVisualColor;
        ColorPickerComponent mColorPicker;

        public ZTrackEditWindow()
        {
            InitializeComponent();
        }

        #region IWindowTrackEditMeta

        public string Title
        {
            get
            {
                return "Pattern edit meta";
            }
        }

        public Track Track
        {
            get
            {
                return mTrack;
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;

            mColorPicker = mApplication.Core.VisualComponents.CreateColorPicker();
            mColorPicker.ColorChanged += ColorPicker_ColorChanged;
            
            ColorEdit.Content = mColorPicker.Display as UIElement;
        }

        private void ColorPicker_ColorChanged(SharpDepend.Datatypes.Color color)
        {
            // Uses the track set by OnShown, so a picker change made before any track is shown
            // passes null.
            mApplication.Core.ZSController.ChangeTrackColor(mTrack, color);
        }

        public void OnShown(object parameter)
        {
            // The parameter must be a Track; any other object makes the cast throw.
            mTrack = (Track)parameter;
            Name.Text = mTrack.Name;
            var c = new SharpDepend.Datatypes.Color(mTrack.Color);
            // Shows the track's stored color, wrapped in the picker's color type.
            mColorPicker.CurrentColor = c;
        }

        public void OnColorChanged(SharpDepend.Datatypes.Color color)
        {
            // Only updates the picker. The track was already changed by whoever raised the change.
            mColorPicker.CurrentColor = color;
        }
        
        #endregion

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;

            // Skips renaming until Initialize has run.
            if (mApplication != null)
            {
                try
                {
                    // If the controller throws while renaming, the name is shown in red until a
                    // later name is accepted.
                    mApplication.Core.ZSController.ChangeTrackName(mTrack, tb.Text);
                    Name.Foreground = Brushes.Black;
                }
                catch(Exception)
                {
                    Name.Foreground = Brushes.Red;
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes the hosting window. Edits already sent to the controller are not undone.
            mWindow.Close();
        }
    }
}
