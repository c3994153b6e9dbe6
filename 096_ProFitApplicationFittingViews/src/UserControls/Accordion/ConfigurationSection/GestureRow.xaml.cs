/*
 * Code-behind for one gesture row. When the row's drag button loads, it hands the button to the
 * button's GestureViewModel. When the right or left option combo box closes with nothing selected,
 * it cancels that combo's view model selection. Both combo handlers read the view model from the
 * named combo's DataContext, not from the sender.
 */
using PRINOZO.VirtualFitting.Features.UserControls;
using Zenrovio.Shared.Controls.WPF;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    /// <summary>
    /// Interaction logic for GestureRow.xaml
    /// </summary>
    public partial class GestureRow : UserControl
    {
        #region Constructor
        public GestureRow()
        {
            InitializeComponent();
        }
        #endregion

        private void DragButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Ignores anything that is not a button, so the handler can be attached to other
            // elements without failing.
            if (sender is not System.Windows.Controls.Primitives.ButtonBase button)
            {
                return;
            }
            // WPF can raise Loaded more than once, so the button is assigned only when the view
            // model holds a different one.
            if (button.DataContext is GestureViewModel gestureViewModel && gestureViewModel.Button != button)
            {
                gestureViewModel.Button = button;
            }
        }

        private void gestureOptionComboRight_DropDownClosed(object sender, System.EventArgs e)
        {
            if (gestureOptionComboRight.DataContext is GestureViewModel gestureViewModel)
            {
                // A closed drop-down with a selected item leaves the view model untouched, and
                // only an empty selection triggers CancelSelection.
                if (gestureOptionComboRight.SelectedItem == null)
                {
                    gestureViewModel.CancelSelection();
                }
            }
        }

        private void gestureOptionComboLeft_DropDownClosed(object sender, System.EventArgs e)
        {
            if (gestureOptionComboLeft.DataContext is GestureViewModel gestureViewModel)
            {
                // Same rule as the right-hand handler, applied to the left-hand combo box.
                if (gestureOptionComboLeft.SelectedItem == null)
                {
                    gestureViewModel.CancelSelection();
                }
            }
        }
    }
}
