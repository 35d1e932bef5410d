/*
 * Every text change either raises Search at once or restarts a DispatcherTimer. The timer's Tick
 * stops it and raises Search once, so a burst of typing yields a single Search after the pause.
 * Enter stops any pending timer before raising Search, so the same text is not searched twice.
 * Escape empties the text, and that change itself goes through OnTextChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace OblaTo.Controls.Sub.Vendors
{
    /// <summary>
    /// A text box that raises Search: at each change (Instant), or once typing has paused for
    /// SearchEventTimeDelay (Delayed), and at once on Enter. Escape clears the text.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        private readonly DispatcherTimer mDelay;

        public SearchTextBox()
        {
            SearchMode = SearchMode.Instant;
            // The default pause is 500 ms; SearchEventTimeDelay reads and writes this interval
            // directly.
            mDelay = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            mDelay.Tick += (sender, e) =>
            {
                // The timer is stopped before raising, or it would keep ticking and repeat the
                // search every interval.
                mDelay.Stop();
                RaiseSearchEvent();
            };
        }

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        public SearchMode SearchMode { get; set; }

        public TimeSpan SearchEventTimeDelay
        {
            get { return mDelay.Interval; }
            set { mDelay.Interval = value; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (SearchMode == SearchMode.Instant)
            {
                RaiseSearchEvent();
            }
            else
            {
                // Stop then Start restarts the count. For example, with 500 ms, keys typed at 0,
                // 300 and 600 ms raise Search once, at 1100 ms.
                mDelay.Stop();
                mDelay.Start();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // When there was text, clearing it runs OnTextChanged. In Instant mode that raises
                // Search with the empty text; in Delayed mode it starts the timer.
                Text = string.Empty;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                mDelay.Stop();
                RaiseSearchEvent();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void RaiseSearchEvent()
        {
            RaiseEvent(new RoutedEventArgs(SearchEvent, this));
        }
    }
}
