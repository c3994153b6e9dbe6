/*
 * Code-behind for a side panel that lists firmware parameters in a data grid and filters the rows
 * by search text, selected context, changed state and parameter source. When the data context
 * becomes a FirmwareParametersSideViewModel, the panel subscribes to its ParameterValuesChanged
 * event; each time the event fires it re-runs the filter, and on unload it unsubscribes. The
 * filter is attached to the grid's default collection view on load, or on the first filter-control
 * change if no items source existed at load. Copy and Refresh commands act on the currently
 * selected rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;
using ProFit.Framework.Utils;

namespace ProFit.Application.TechnicalToolbox.Parameters.Views
{
    public partial class FirmwareParametersSideView
    {
        public FirmwareParametersSideView()
        {
            InitializeComponent();
        }

        private void ParameterDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Copy places the selected rows on the clipboard, and Refresh passes them to the view
            // model.
            parameterDataGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, MenuItemCopy_Click));
            parameterDataGrid.CommandBindings.Add(new CommandBinding(CustomCommands.Refresh, MenuItemRefresh_Click));
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is FirmwareParametersSideViewModel viewModel)
            {
                // This subscription is removed again in the Unloaded handler.
                viewModel.ParameterValuesChanged += DataContext_ParameterValuesChanged;
            }
        }

        private void DataContext_ParameterValuesChanged(object sender, EventArgs e)
        {
            // Marshal the call to the UI thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Manually refresh the list...
                var viewSource = System.Windows.Data.CollectionViewSource.GetDefaultView(parameterDataGrid.ItemsSource);
                // Refresh re-runs UserFilter over every item, so rows whose changed state has
                // flipped appear or disappear without the collection itself changing.
                viewSource?.Refresh();
            }));
        }

        private void UserControl_Loaded(object sender, EventArgs e)
        {
            if (parameterDataGrid?.ItemsSource != null)
            {
                var viewSource = System.Windows.Data.CollectionViewSource.GetDefaultView(parameterDataGrid.ItemsSource);
                // Attached only when an items source already exists at load; otherwise
                // FilterControl_Changed attaches it the first time a filter control changes.
                viewSource.Filter = UserFilter;
            }
        }

        private void FirmwareParametersSideView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not FirmwareParametersSideViewModel viewModel)
            {
                return;
            }
            viewModel.ParameterValuesChanged -= DataContext_ParameterValuesChanged;
        }

        private void FilterControl_Changed(object sender, EventArgs e)
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(parameterDataGrid.ItemsSource);
            if (view == null)
            {
                return;
            }
            // Attaches the filter lazily if the Loaded handler found no items source to attach it
            // to.
            if (view.Filter == null)
            {
                view.Filter = UserFilter;
            }
            view.Refresh();
        }

        private bool UserFilter(object item)
        {
            if(item is not ParameterViewModel parameterViewModel)
            {
                return false;
            }
            // An empty search box yields an empty string, which Contains always matches, so the
            // text test then passes every row.
            var filter = parameterFilter.Text.ToLower(System.Globalization.CultureInfo.CurrentCulture);
            var selectedContextFilter = contextComboBox.SelectedItem?.ToString();
            var showDigitalParameters = showAllParametersCheckBox.IsChecked.GetValueOrDefault();
            // With no context selected, every row is hidden.
            if (string.IsNullOrEmpty(selectedContextFilter))
            {
                return false;
            }
            // if they only wanted to show changes and this hasn't changed, don't show it
            if(showOnlyChangesCheckBox.IsChecked.GetValueOrDefault() && !parameterViewModel.HasChanged)
            {
                return false;
            }
            //if we don't want to show digital parameters and this is a digital parameter, don't show it
            if (!showDigitalParameters && parameterViewModel.ParameterSource == ParameterSource.LiveAidAccess)
            {
                return false;
            }

            // "All Contexts" matches the text against either the context or the name, so "temp"
            // shows a row whose context contains it even when its name does not. A specific
            // context must match exactly, and the text is then checked against the name only.
            if (selectedContextFilter == "All Contexts")
            {
                return parameterViewModel.Context.ToLower(System.Globalization.CultureInfo.CurrentCulture).Contains(filter)
                || parameterViewModel.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture).Contains(filter);
            }
            else
            {
                return parameterViewModel.Context == selectedContextFilter &&
                    parameterViewModel.Name.ToLower(System.Globalization.CultureInfo.CurrentCulture).Contains(filter);
            }
           
        }

        private void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            // Only selected items that are ParameterViewModel are copied, tab-delimited with a
            // header row so they paste into separate columns.
            System.Windows.Clipboard.SetText(FirmwareParametersSideViewModel.GetDelimitedParametersWithHeaders(parameterDataGrid.SelectedItems.OfType<ParameterViewModel>(), "\t"));
        }

        private void MenuItemRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Without the expected view model as data context, the command does nothing.
            if(DataContext is not FirmwareParametersSideViewModel viewModel)
            {
                return;
            }
            viewModel.RefreshDigitalParameterAccessParameters(parameterDataGrid.SelectedItems.OfType<ParameterViewModel>());
        }
    }
}
