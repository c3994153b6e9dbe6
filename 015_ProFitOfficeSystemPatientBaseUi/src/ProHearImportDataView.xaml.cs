using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for ProHearImportDataView.xaml
    /// </summary>
    public partial class ProHearImportDataView : UserControl
    {
        public ProHearImportDataView()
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
            // Links with no address, such as an empty HelpAddress setting, do nothing but are
            // still marked handled.
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.AbsoluteUri))
            {
                // UseShellExecute is needed on .NET Core and later to open a URL in the default
                // browser.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }

            e.Handled = true;
        }
    }
}
