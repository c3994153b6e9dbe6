using System.Windows.Controls;
using ProFit.Setup.ViewModel;

namespace ProFit.Setup.Frame_Pages
{
    /// <summary>
    /// The welcome page's buttons: Cancel, and Next to the options once the licence is agreed to.
    /// </summary>
    public partial class CancelNextButtonPage : Page
    {
        public CancelNextButtonPage(SetupViewModel setupViewModel)
        {
            InitializeComponent();
            DataContext = setupViewModel;
        }
    }
}
