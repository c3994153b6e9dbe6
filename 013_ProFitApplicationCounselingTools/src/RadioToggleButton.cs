using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// RadioButton sub-class that can optionally toggle back from 
    /// IsChecked==true to IsChecked==false
    /// if User Interface conditions:
    ///    1) User clicked an already checked RadioToggleButton
    ///    2) ThreeState option was NOT checked.
    /// are met.
    /// 
    /// This allows for a radio-like button to mass update a group of controls
    /// (such as a seires of RadioButton controls), and at the same time turn
    /// itself off as the desired action (such as clearing all selections).
    /// </summary>
    public class RadioToggleButton : RadioButton
    {
        /// <summary>
        /// The base implementation is not called, so RadioButton's rule that a click can only check
        /// is replaced by this toggle.
        /// </summary>
        protected override void OnToggle()
        {
            // When clicked, own IsChecked is true...
            // So if it was already true, we act as though it was not.
            if (this.IsChecked == true)
            {
                // Unless we are ThreeState, set IsChecked as false,
                // otherwise we use UI Automation Toggle State of Indeterminate,
                // Which may allow Groups to be all off if user desires...
                this.IsChecked = (this.IsThreeState) ? null : (bool?)false;
                return;
            }

            // A button that was unchecked becomes checked;
            // an indeterminate one becomes unchecked.
            this.IsChecked = this.IsChecked.HasValue;

        }
    }
}
