/*
 * Edits a pattern's name and color, and can save the pattern as a preset. OnShown takes the
 * Pattern to edit, so it must come after Initialize, which creates the color picker. Name and
 * color edits go to ZSController. OnColorChanged updates the picker when the color is changed from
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
using ValraVo.ApplicationInterface;
using ValraVo.VisualComponents;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaktionslogik für ZPatternEditWindow.xaml
    /// </summary>
    public partial class ZPatternEditWindow : UserControl, IWindowPatternEdit
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        
        Pattern mPattern;

        SolidColorBrush mVisualColor;
        ColorPickerComponent mColorPicker;

        public ZPatternEditWindow()
        {
            InitializeComponent();
        }

        #region IPatternEditWindow

        public string Title
        {
            get
            {
                return "Pattern edit meta";
            }
        }

        public Pattern Pattern
        {
            get
            {
                return mPattern;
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
            mApplication.Core.ZSController.ChangePatternColor(mPattern, color);
        }

        public void OnShown(object parameter)
        {
            // The parameter must be a Pattern; any other object makes the cast throw.
            mPattern = (Pattern)parameter;
            Name.Text = mPattern.Name;
            var c = new SharpDepend.Datatypes.Color(mPattern.Color);
            mColorPicker.CurrentColor = c;
        }

        public void OnColorChanged(SharpDepend.Datatypes.Color color)
        {
            // Only moves the picker to the new color. The pattern itself is changed through the
            // controller.
            mColorPicker.CurrentColor = color;
        }
        
        #endregion

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;

            // Name changes are ignored until Initialize has set the application, in case the text
            // changes before that.
            if (mApplication != null)
            {
                try
                {
                    // If the controller throws while renaming, the name is shown in red. Black is
                    // restored on the next accepted change.
                    mApplication.Core.ZSController.ChangePatternName(mPattern, tb.Text);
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
            mWindow.Close();
        }

        private void button_SaveAsPreset_Click(object sender, RoutedEventArgs e)
        {
            // The callback closes this window and switches the host to the pattern overview page.
            // This happens only when AddToPreset invokes it.
            mApplication.Core.ZSController.AddToPreset(Pattern, delegate
            {
                mWindow.Close();
                mApplication.HostWindow.ShowPage<IPatternOverviewInterface>();
            });
        }
    }
}
