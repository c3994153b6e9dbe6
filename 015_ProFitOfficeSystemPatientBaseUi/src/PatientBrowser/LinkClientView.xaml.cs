/*
 * Code-behind for the link-client view: when the search box raises its Search event, the text is
 * passed to the LinkClientViewModel in DataContext. If the sender or the DataContext is of another
 * type, nothing happens.
 */
using Zenrovio.Shared.Controls.WPF;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    /// <summary>
    /// Interaction logic for LinkClientView.xaml
    /// </summary>
    public partial class LinkClientView : UserControl
    {
        public LinkClientView()
        {
            InitializeComponent();
        }

        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as LinkClientViewModel;
            var searchTextBox = sender as SearchTextBox;
            if (viewModel != null && searchTextBox != null)
            {
                viewModel.DoSearch(searchTextBox.Text);
            }
        }
    }
}
