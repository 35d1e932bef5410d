/*
 * A user control that, when its add button is clicked, raises OnMixerChannelAdded with this
 * control as sender and the text currently in NameLabel as the argument; if no handler is
 * attached, the click does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interakční logika pro ZAddMixerChannel.xaml
    /// </summary>
    public partial class ZAddMixerChannel : UserControl
    {
        public event EventHandler<string> OnMixerChannelAdded;

        public ZAddMixerChannel()
        {
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (OnMixerChannelAdded != null)
            {
                OnMixerChannelAdded.Invoke(this, NameLabel.Text);
            }
        }
    }
}
