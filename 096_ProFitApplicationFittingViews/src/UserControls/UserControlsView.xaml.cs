/*
 * Code-behind for the user-controls view, exported through MEF under its own type, with a
 * text-block mouse-down handler that toggles a bound boolean adjustment.
 */
using ProFit.Controls.General.WPF;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.UserControls
{
    /// <summary>
    /// Interaction logic for UserControlsView.xaml
    /// </summary>
    [Export(typeof(UserControlsView))]
    public partial class UserControlsView : UserControl
    {
        public UserControlsView()
        {
            InitializeComponent();
        }

        private void AutomationTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element.IsEnabled)
            {
                // Toggles only when both the clicked element and its bound
                // IBooleanAdjustmentViewModel are enabled; other data contexts are ignored.
                if (element.DataContext is IBooleanAdjustmentViewModel model && model.IsEnabled)
                {
                    model.IsSelected = !model.IsSelected;
                }
            }
        }
    }
}
