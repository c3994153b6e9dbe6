using System.Windows.Controls;
using ProFit.Setup.ViewModel;

namespace ProFit.Setup
{
    /// <summary>
    /// The installation page: each queued install step with its progress, from the Installs that its
    /// model exposes.
    /// </summary>
    public partial class ItemInstallationsPage : Page
    {
        public ItemInstallationsPage(ItemInstallationPageModel itemInstallationPageModel)
        {
            InitializeComponent();
            DataContext = itemInstallationPageModel;
        }

        /// <summary>
        /// Moves the list on by one page, so the steps now running come into view.
        /// </summary>
        public void ScrollInstallItems()
        {
            InstallItems.PageDown();
        }
    }
}
