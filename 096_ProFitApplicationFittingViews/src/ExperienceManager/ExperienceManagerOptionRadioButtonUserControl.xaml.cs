/*
 * Code-behind for a radio-button-style list whose items each have an option choice as DataContext.
 * Clicking a label selects its choice when that choice is enabled. Mouse enter and leave toggle
 * the choice's selection preview, and a change in the hover behavior toggles whether the choice
 * shows its external description. IsExtendedView is a bindable flag with no logic here.
 */
using ProFit.Controls.General.WPF;
using ProFit.Controls.General.WPF.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Interaction logic for ExperienceManagerOptionRadioButtonUserControl.xaml
    /// </summary>
    public partial class ExperienceManagerOptionRadioButtonUserControl : UserControl
    {
        public static readonly DependencyProperty IsExtendedViewProperty = DependencyProperty.Register("IsExtendedView", typeof(bool), typeof(ExperienceManagerOptionRadioButtonUserControl));

        public ExperienceManagerOptionRadioButtonUserControl()
        {
            InitializeComponent();
        }

        public bool IsExtendedView
        {
            get { return (bool)GetValue(IsExtendedViewProperty); }
            set { SetValue(IsExtendedViewProperty, value); }
        }

        #region UI Event Handlers
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleClick(sender);
        }

        private void OptionFrameworkElement_MouseEnter(object sender, MouseEventArgs e)
        {
            // Elements whose DataContext is not an option choice are ignored here and in the other
            // handlers.
            if (((FrameworkElement)sender).DataContext is IOptionAdjustmentChoice)
            {
                ((IOptionAdjustmentChoice)((FrameworkElement)sender).DataContext).IsSelectionPreviewed = true;
            }
        }

        private void OptionFrameworkElement_MouseLeave(object sender, MouseEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is IOptionAdjustmentChoice)
            {
                ((IOptionAdjustmentChoice)((FrameworkElement)sender).DataContext).IsSelectionPreviewed = false;
            }
        }

        private void OptionFrameworkElement_MouseHoverChanged(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is IOptionAdjustmentChoice choice)
            {
                // Reads the attached hover state from the sender after it has changed, so the
                // description follows both entering and leaving.
                bool isMouseHover = MouseHoverBehavior.GetIsMouseHover(sender as DependencyObject);
                choice.ShowExternalDescription = isMouseHover;
            }
        }

        #endregion

        /// <summary>
        /// Static because it works only on the sender's DataContext. A disabled choice, or a sender
        /// without a choice, ignores the click.
        /// </summary>
        private static void HandleClick(object sender)
        {
            IOptionAdjustmentChoice optionChoice = ((FrameworkElement)sender).DataContext as IOptionAdjustmentChoice;

            if (optionChoice != null && optionChoice.IsEnabled)
            {
                optionChoice.IsSelected = true;
            }
        }
    }
}
