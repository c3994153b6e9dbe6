/*
 * Code-behind for the about view; the constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace ProFitUpdater.SystemTray.UpdaterView
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutView"/> class.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
