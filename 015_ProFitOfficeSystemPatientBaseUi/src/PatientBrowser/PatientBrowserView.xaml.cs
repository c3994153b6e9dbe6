/*
 * Code-behind for the patient browser control, which hands user actions to the
 * PatientBrowserViewModel found in DataContext. Once loaded, the control puts keyboard focus on
 * the search box. A search sends the box's text to the view model's DoSearch, and a double click
 * on the patient list runs its SelectPatientCommand. Double clicks on expanders are marked
 * handled, and a selected tree item that is not visible is scrolled into view and focused. Each
 * handler does nothing when DataContext is not a PatientBrowserViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.OfficeSystem.PatientBase.Ui.TreeListViewControl;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    /// <summary>
    /// Interaktionslogik für PatientBrowserView.xaml
    /// </summary>
    public partial class PatientBrowserView : UserControl
    {
        #region Konstruktoren

        /// <summary>
        /// Konstruktor
        /// </summary>
        public PatientBrowserView()
        {
            InitializeComponent();

            // Focus is set in Loaded rather than here, because the search box cannot take keyboard
            // focus until the control is in the visual tree.
            this.Loaded += PatientBrowserView_Loaded;
        }

        /// <summary>
        /// Event Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PatientBrowserView_Loaded(object sender, RoutedEventArgs e)
        {
            _searchBox.Focus();
        }
        #endregion

        #region events

        /// <summary>
        /// Event Search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            // Both casts use "as", so a missing view model or an unexpected sender skips the
            // search without throwing.
            var viewModel = DataContext as PatientBrowserViewModel;
            var searchBox = sender as SearchTextBox;
            if (viewModel != null && searchBox != null)
            {
                viewModel.DoSearch(searchBox.Text);
            }
        }


        /// <summary>
        /// Event HandlePatientListViewDoubleClick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandlePatientListViewDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as PatientBrowserViewModel;
            if (viewModel != null)
            {
                // The command runs with a null parameter, and CanExecute is not checked first.
                viewModel.SelectPatientCommand.Execute(null);
            }
        }

        /// <summary>
        /// Event Expander_OnPreviewMouseDoubleClick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expander_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Setting Handled during the preview phase means handlers that skip handled events
            // never react to this double click.
            e.Handled = true;
        }

        /// <summary>
        /// Event HandlePatientItemSelected (BringIntoView)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandlePatientItemSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as TreeListViewItem;
                // Only a selected item that is neither focused nor visible is moved, so a visible
                // selection leaves focus where it is, for example in the search box.
                if (item != null && item.IsSelected && !item.IsFocused && !item.IsVisible)
                {
                    item.BringIntoView();
                    item.Focus();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
