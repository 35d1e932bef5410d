/*
 * The colour lives in a dependency property. Its change callback moves the four sliders, repaints
 * the preview, then raises the bubbling SelectedColorChanged routed event. Moving a slider builds
 * a new colour from all four slider values and sets SelectedColor, which runs that same callback.
 * The mUpdating flag breaks the loop between the two paths: while the callback writes the sliders,
 * their ValueChanged handlers do not write a colour back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OblaTo.Controls.Preferences.ValueEdits
{
    /// <summary>
    /// Picks a colour with one slider for each of alpha, red, green and blue over a preview.
    /// SelectedColorChanged is raised for every change, from the sliders or from code.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(Colors.Black, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        /// <summary>
        /// Slider order is A, R, G, B. ShowColor and Slider_ValueChanged both index by this order,
        /// so the label array and both methods must change together.
        /// </summary>
        private readonly Slider[] mSliders = new Slider[4];
        private readonly Rectangle mPreview;
        private bool mUpdating;

        public ColorPicker()
        {
            StackPanel panel = new StackPanel();
            mPreview = new Rectangle { Height = 32, Margin = new Thickness(4) };
            panel.Children.Add(mPreview);
            string[] names = { "A", "R", "G", "B" };
            for (int i = 0; i < 4; i++)
            {
                DockPanel row = new DockPanel { Margin = new Thickness(4, 2, 4, 2) };
                TextBlock label = new TextBlock { Text = names[i], Width = 16, VerticalAlignment = VerticalAlignment.Center };
                DockPanel.SetDock(label, Dock.Left);
                // Snapping to whole steps between 0 and 255 keeps every value castable to a byte
                // without loss. For example, a drag to 127.6 snaps to 128.
                mSliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                mSliders[i].ValueChanged += Slider_ValueChanged;
                row.Children.Add(label);
                row.Children.Add(mSliders[i]);
                panel.Children.Add(row);
            }
            Content = panel;
            // The default value Black never runs the change callback, so the sliders and preview
            // are filled here by hand. Black gives A at 255 and R, G and B at 0; without this call
            // the preview would have no fill.
            ShowColor(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.ShowColor((Color)e.NewValue);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }

        private void ShowColor(Color color)
        {
            // Each slider write raises ValueChanged. Without the flag, setting A alone would build
            // a colour from the new A and the old R, G and B, and set it as SelectedColor
            // mid-update.
            mUpdating = true;
            mSliders[0].Value = color.A;
            mSliders[1].Value = color.R;
            mSliders[2].Value = color.G;
            mSliders[3].Value = color.B;
            mUpdating = false;
            mPreview.Fill = new SolidColorBrush(color);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast to byte is exact because the sliders snap to whole values within 0 to 255.
            if (!mUpdating)
                SelectedColor = Color.FromArgb((byte)mSliders[0].Value, (byte)mSliders[1].Value, (byte)mSliders[2].Value, (byte)mSliders[3].Value);
        }
    }
}
