using System.Windows.Controls;
using ProFit.Setup.ViewModel;

namespace ProFit.Setup.Frame_Pages
{
    /// <summary>
    /// The options page's buttons: Cancel, and Install, which the install command enables while the
    /// install location is valid.
    /// </summary>
    public partial class CancelInstallButtonPage : Page
    {
        public CancelInstallButtonPage(SetupViewModel setupViewModel)
        {
            InitializeComponent();
            DataContext = setupViewModel;
        }
    }
}
