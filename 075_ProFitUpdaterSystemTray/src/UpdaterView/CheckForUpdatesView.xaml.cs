/*
 * Code-behind for the check-for-updates view; the constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace ProFitUpdater.SystemTray.UpdaterView
{
    /// <summary>
    /// Interaction logic for CheckForUpdatesView.xaml
    /// </summary>
    public partial class CheckForUpdatesView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckForUpdatesView"/> class.
        /// </summary>
        public CheckForUpdatesView()
        {
            InitializeComponent();
        }
    }
}
