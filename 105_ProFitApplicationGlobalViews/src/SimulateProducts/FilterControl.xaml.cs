/*
 * Code-behind for a filter panel. Its reset button asks the ProductInitialSelectionManager in the
 * DataContext to clear the filters while a wait cursor is shown, and its toggle buttons are forced
 * back to checked on every click.
 */
using ProFit.ProductSelection;
using Zenrovio.Shared.Controls.WPF;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl : UserControl
    {
        #region Construction + Finalization
        public FilterControl()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods: Event Dispatch - Private Handlers

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // The finally block restores the cursor even if ResetFilters throws; when the
            // DataContext is not a ProductInitialSelectionManager, nothing is reset but the cursor
            // still switches and restores.
            ApplicationCursorManager.SetCursor(CursorType.Wait);

            try
            {
                ProductInitialSelectionManager viewModel = DataContext as ProductInitialSelectionManager;
                if (viewModel != null)
                {
                    viewModel.ResetFilters();
                }
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Hack: Avoid a toggle's checkbox from being unchecked within an ItemsControl if the
            // IsChecked property isn't specified as TwoWay.
            System.Windows.Controls.Primitives.ToggleButton toggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (toggleButton != null)
            {
                // Setting IsChecked to true on every click means a click can never leave the
                // toggle unchecked.
                toggleButton.IsChecked = true;
            }
        }

        #endregion
    }
}
