/*
 * Code-behind for the feedback-canceller view that turns mouse events on option elements into
 * changes on their IOptionAdjustmentChoice data context. Entering and leaving an element previews
 * the selection, hover changes show or hide the external description, and a mouse-down on a label
 * selects the choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Controls.General.WPF;
using ProFit.Controls.General.WPF.Behaviors;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Interaction logic for FeedbackCancellerView.xaml
    /// </summary>
    public partial class FeedbackCancellerView : UserControl
    {   
        public FeedbackCancellerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any mouse button pressed on the label selects it, through the same enabled check as the
        /// other handlers.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleClick(sender);
        }

        private void OptionFrameworkElement_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender must be a FrameworkElement or the cast throws; a data context of another
            // type, or a disabled choice, leaves everything unchanged.
            var framework = ((FrameworkElement)sender).DataContext as IOptionAdjustmentChoice;
            if (framework != null && framework.IsEnabled)
            {
                framework.IsSelectionPreviewed = true;
            }
        }

        private void OptionFrameworkElement_MouseLeave(object sender, MouseEventArgs e)
        {
            var framework = ((FrameworkElement)sender).DataContext as IOptionAdjustmentChoice;
            if (framework != null && framework.IsEnabled)
            {
                framework.IsSelectionPreviewed = false;
            }
        }

        private void OptionFrameworkElement_MouseHoverChanged(object sender, RoutedEventArgs e)
        {
            var framework = ((FrameworkElement)sender).DataContext as IOptionAdjustmentChoice;
            if (framework != null && framework.IsEnabled)
            {
                // Copies the current hover state from MouseHoverBehavior, so the description
                // follows the pointer both in and out.
                framework.ShowExternalDescription = MouseHoverBehavior.GetIsMouseHover(sender as DependencyObject);
            }
        }
        
        private static void HandleClick(object sender)
        {
            var item = ((FrameworkElement)sender).DataContext as IOptionAdjustmentChoice;
            if (item != null && item.IsEnabled)
            {
                item.IsSelected = true;
            }
        }
    }
}
