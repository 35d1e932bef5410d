/*
 * A top-level window whose XAML title bar, resize panel and minimize, maximize and close buttons
 * are handed to a WindowResizerHelper, with an OnHiding event other code can raise.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using OblaTo.Classes;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaction logic for zwindow.xaml
    /// </summary>
    public partial class ZWindow : Window
    {
        public ZWindow()
        {
            InitializeComponent();

            WindowResizerHelper helper = new WindowResizerHelper(
                ResizePanel, MinButton, MaxButton, CloseButton, TopPanel, this);
        }

        public event Action OnHiding;

        internal void RaiseOnHiding()
        {
            // The check is needed because the delegate is null when no handler is attached.
            if (OnHiding != null)
                OnHiding();
        }
    }
}
