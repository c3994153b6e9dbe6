/*
 * Code-behind for the per-side configuration view. Besides loading the XAML, it handles hyperlink
 * navigation by passing the link's URI to the operating system shell.
 */
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for ConfigurationSideView
    /// </summary>
    public partial class ConfigurationSideView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSideView"/> class.
        /// </summary>
        public ConfigurationSideView()
        {
            InitializeComponent();
        }

        private void ConfigurationValueHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true so that a URI, rather than an executable, is opened
            // with the system's default handler.
            Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()) { UseShellExecute = true });
            // Marking the event handled stops WPF from also trying to navigate to the link itself.
            e.Handled = true;
        }
    }
}
