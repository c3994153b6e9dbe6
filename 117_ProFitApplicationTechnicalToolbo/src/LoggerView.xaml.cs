/*
 * Code-behind of the log view. On load it hooks into the default collection view of the entry
 * list, auto-scrolling to the newest entry and filtering by the category search text. Selection
 * changes are trimmed to one contiguous block of selected entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for LoggerView.xaml
    /// </summary>
    public partial class LoggerView : UserControl
    {
        public LoggerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The filter and scroll handler are attached only when the list already has an ItemsSource
        /// at load time. Unloading detaches only the scroll handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var view = CollectionViewSource.GetDefaultView(logEntriesTreeView?.ItemsSource);
            if (view != null)
            {
                view.CollectionChanged += View_CollectionChanged;
                view.Filter = UserFilter;
            }
        }

        private void LoggerView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            var view = CollectionViewSource.GetDefaultView(logEntriesTreeView?.ItemsSource);
            if (view != null)
            {
                view.CollectionChanged -= View_CollectionChanged;
            }
        }

        private void View_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Scrolls to the last item, so the newest entry stays visible after the collection
            // changes.
            if (logEntriesTreeView.Items.Count > 0)
            {
                logEntriesTreeView.ScrollIntoView(logEntriesTreeView.Items[logEntriesTreeView.Items.Count - 1]);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(logEntriesTreeView.ItemsSource).Refresh();
        }

        private bool UserFilter(object item)
        {
            var logEntryViewModel = item as LogEntryViewModel;
            // Blank or whitespace-only search text shows every entry.
            var searchText = categorySearchText.Text.Trim();
            return (string.IsNullOrEmpty(searchText) || logEntryViewModel.Category.IsPartialMatch(searchText));
        }

        private void logEntriesTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // Walks the entries in displayed order and keeps the run of consecutive selected
            // entries. A gap clears the run unless the run already holds a newly added entry, in
            // which case the walk stops. Example: with A, C and D selected and D just added, A is
            // dropped at gap B, the run becomes C and D, and E ends the walk.
            bool sequenceFound = false;
            var selectedItemsInShiftRange = new List<LogEntryViewModel>();
            foreach (var item in logEntriesTreeView.Items.OfType<LogEntryViewModel>())
            {
                if (logEntriesTreeView.SelectedItems.Contains(item))
                {
                    selectedItemsInShiftRange.Add(item);
                    if (e.AddedItems.Contains(item))
                    {
                        sequenceFound = true;
                    }
                }
                else
                {
                    if (sequenceFound)
                    {
                        break;
                    }
                    selectedItemsInShiftRange.Clear();
                }
            }

            // Everything selected outside that run, A in the example, is deselected.
            List<LogEntryViewModel> selectedItemsOutsideShiftRange = new List<LogEntryViewModel>();
            foreach (var item in logEntriesTreeView.SelectedItems.OfType<LogEntryViewModel>())
            {
                if (!selectedItemsInShiftRange.Contains(item))
                {
                    selectedItemsOutsideShiftRange.Add(item);
                }
            }

            foreach (var item in selectedItemsOutsideShiftRange)
            {
                logEntriesTreeView.SelectedItems.Remove(item);
            }
        }
    }
}
