/*
 * Raises a bubbling Search routed event in two ways. A DispatcherTimer, restarted on every text
 * change, fires once typing has paused for its interval, and Enter fires at once. Both paths go
 * through RaiseSearch, which stops the timer so a pending pause cannot raise a second Search for
 * the same text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// A text box that asks for a search (the Search event) when Enter is pressed, and when the
    /// typing pauses for SearchDelay.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        private readonly DispatcherTimer _pause;

        public SearchTextBox()
        {
            // The default pause is 500 ms; SearchDelay reads and writes this interval directly.
            _pause = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _pause.Tick += (sender, e) => RaiseSearch();
        }

        public event RoutedEventHandler Search
        {
            add => AddHandler(SearchEvent, value);
            remove => RemoveHandler(SearchEvent, value);
        }

        public TimeSpan SearchDelay
        {
            get => _pause.Interval;
            set => _pause.Interval = value;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Stop then Start restarts the countdown, so only the last change in a burst leads to
            // a search. Example: with keys 200 ms apart, 500 ms never passes until the typing
            // stops.
            _pause.Stop();
            _pause.Start();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                RaiseSearch();
                // The key is marked handled so Enter goes no further up the tree.
                e.Handled = true;
            }
        }

        private void RaiseSearch()
        {
            _pause.Stop();
            RaiseEvent(new RoutedEventArgs(SearchEvent, this));
        }
    }
}
