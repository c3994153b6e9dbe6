using System.Windows.Controls;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// A scroll viewer that follows its content's end while the user has left it there (a growing
    /// log or message list), and stays put once the user scrolls elsewhere.
    /// </summary>
    public class AutoScrollViewer : ScrollViewer
    {
        private bool _following = true;

        /// <summary>
        /// Scrolls back to the top, for new content (the main content area of the top-level view); following
        /// the end is then decided again by the next scroll change.
        /// </summary>
        public void Reset()
        {
            ScrollToHome();
        }

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);
            if (e.ExtentHeightChange == 0)
            {
                _following = VerticalOffset >= ScrollableHeight;
            }
            else if (_following)
            {
                ScrollToEnd();
            }
        }
    }
}
