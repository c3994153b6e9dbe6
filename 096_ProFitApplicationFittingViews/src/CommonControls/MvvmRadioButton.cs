using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.CommonControls
{
    /// <summary>
    /// RadioButton that does not check itself.
    /// </summary>
    public class MvvmRadioButton : RadioButton
    {
        /// <summary>
        /// Checking is left to the bound view model; skipping the base call also suppresses the
        /// Checked event.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            // Do nothing, dam you!
        }

        /// <summary>
        /// Clicks never toggle the button locally.
        /// </summary>
        protected override void OnToggle()
        {
            // Do nothing, dam you!
        }
    }
}
