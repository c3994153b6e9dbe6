/*
 * Code-behind for a user control that shows which option is under the mouse. Entering an element
 * whose DataContext implements IOptionAdjustmentChoice sets that choice's IsSelectionPreviewed to
 * true, and leaving the element sets it back to false.
 */
using ProFit.Controls.General.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.CommonControls
{
    public partial class OptionSingleRadioButtonUserControl : UserControl
    {
        public OptionSingleRadioButtonUserControl()
        {
            InitializeComponent();
        }     

        private void OptionFrameworkElement_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only data contexts that implement IOptionAdjustmentChoice are touched; hovering any
            // other element has no effect.
            if ((sender as FrameworkElement).DataContext is IOptionAdjustmentChoice)
            {
                ((sender as FrameworkElement).DataContext as IOptionAdjustmentChoice).IsSelectionPreviewed = true;
            }
        }

        private void OptionFrameworkElement_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((sender as FrameworkElement).DataContext is IOptionAdjustmentChoice)
            {
                ((sender as FrameworkElement).DataContext as IOptionAdjustmentChoice).IsSelectionPreviewed = false;
            }
        }
    }
}
