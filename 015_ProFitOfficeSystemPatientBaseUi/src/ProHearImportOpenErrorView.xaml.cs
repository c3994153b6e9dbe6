using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Navigation;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for ProHearImportOpenErrorView.xaml
    /// </summary>
    public partial class ProHearImportOpenErrorView : UserControl
    {
        public ProHearImportOpenErrorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handle the request action caused by clicking the user guide link.
        /// </summary>
        /// <param name="sender">The object causing the event.</param>
        /// <param name="e">The event arguments.</param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Unlike the import view, this does not check for a missing address, so an empty
            // setting reaches Process.Start.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
