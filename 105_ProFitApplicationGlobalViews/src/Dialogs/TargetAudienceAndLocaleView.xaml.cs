/*
 * Code-behind for a user control that shows the view model's current step as a visual state and
 * reports which region button the mouse is over. When a data context is assigned, the handler
 * moves layoutRoot to the state named by State, without transitions; region buttons write their
 * own data-context string to HoveredRegion on enter and set it to null on leave.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Interaction logic for TargetAudienceAndLocaleView.xaml
    /// </summary>
    public partial class TargetAudienceAndLocaleView : UserControl
    {
        public TargetAudienceAndLocaleView()
        {
            InitializeComponent();
            DataContextChanged += (o, e) =>
                                  {
                                      // The direct cast throws InvalidCastException for any other
                                      // type, and a null DataContext makes dc null so reading
                                      // State throws.
                                      var dc = (TargetAudienceAndLocaleViewModel)DataContext;
                                      VisualStateManager.GoToElementState(layoutRoot, dc.State, false);
                                  };
        }

        private void RegionButton_MouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as TargetAudienceAndLocaleViewModel).HoveredRegion = (sender as Button).DataContext as string;
        }

        private void RegionButton_MouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as TargetAudienceAndLocaleViewModel).HoveredRegion = null;
        }
    }
}
