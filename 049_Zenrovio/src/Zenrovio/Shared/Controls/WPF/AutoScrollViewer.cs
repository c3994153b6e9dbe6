using System.Windows.Controls;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// The scroll viewer around the top-level view's main content area. Its vertical scrolling is disabled, as
    /// horizontal is by default, so that a screen is measured with the window's height (the fitting screen's panel
    /// splits that height between its views, and takes an unbounded one as none).
    /// </summary>
    public class AutoScrollViewer : ScrollViewer
    {
        public AutoScrollViewer()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Scrolls back to the top, for new content (the main content area of the top-level view).
        /// </summary>
        public void Reset()
        {
            ScrollToHome();
        }
    }
}
