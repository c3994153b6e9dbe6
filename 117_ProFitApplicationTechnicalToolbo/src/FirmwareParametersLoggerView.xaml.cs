/*
 * Code-behind for the firmware parameter log view, which has a left list and a right list. On load
 * it hooks both lists' default collection views to scroll to the newest entry on every change and
 * to filter entries by parameter-name prefix. The filter text box refreshes both views, and
 * unloading detaches the change handler.
 */
using System;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Data;

namespace ProFit.Application.TechnicalToolbox
{
    public partial class FirmwareParametersLoggerView : UserControl
    {
        public FirmwareParametersLoggerView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A list whose ItemsSource is null at load gets neither auto-scroll nor filtering.
            if (leftLogEntriesListView?.ItemsSource != null)
            {
                var cl = CollectionViewSource.GetDefaultView(leftLogEntriesListView.ItemsSource);
                cl.CollectionChanged += View_CollectionChanged;
                cl.Filter = UserFilter;
            }

            if (rightLogEntriesListView?.ItemsSource != null)
            {
                var cr = CollectionViewSource.GetDefaultView(rightLogEntriesListView.ItemsSource);
                cr.CollectionChanged += View_CollectionChanged;
                cr.Filter = UserFilter;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh re-runs UserFilter over every entry in both lists on each text change.
            CollectionViewSource.GetDefaultView(leftLogEntriesListView.ItemsSource).Refresh();
            CollectionViewSource.GetDefaultView(rightLogEntriesListView.ItemsSource).Refresh();
        }

        private void View_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A change in either view scrolls both lists to their last visible item, so a change
            // on one side also moves the other side.
            if (leftLogEntriesListView.Items.Count > 0)
            {
                leftLogEntriesListView.ScrollIntoView(leftLogEntriesListView.Items[^1]);
            }

            if (rightLogEntriesListView.Items.Count > 0)
            {
                rightLogEntriesListView.ScrollIntoView(rightLogEntriesListView.Items[^1]);
            }
        }

        /// <summary>
        /// Empty or whitespace-only text shows every entry. Otherwise the untrimmed text must begin
        /// ParameterName, ignoring case. Example: "ga" keeps an entry named "GAIN", but " ga" with
        /// a leading space does not.
        /// </summary>
        private bool UserFilter(object item)
        {
            var entry = item as FirmwareParameterLogEntryViewModel;
            var filter = parameterFilter.Text;

            //parameter filter
            return
                string.IsNullOrEmpty(filter.Trim()) ||
                entry.ParameterName.StartsWith(filter, StringComparison.InvariantCultureIgnoreCase);
        }

        private void FirmwareParametersLoggerView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (leftLogEntriesListView?.ItemsSource != null)
            {
                // GetDefaultView returns the same view for the same collection, so this removes
                // the handler that was added on load. The Filter stays set.
                CollectionViewSource.GetDefaultView(leftLogEntriesListView.ItemsSource).CollectionChanged -= View_CollectionChanged;
            }

            if (rightLogEntriesListView?.ItemsSource != null)
            {
                CollectionViewSource.GetDefaultView(rightLogEntriesListView.ItemsSource).CollectionChanged -= View_CollectionChanged;
            }
        }
    }
}
