using System.Windows.Controls;
using ProFit.Setup.ViewModel;

namespace ProFit.Setup.Frame_Pages
{
    /// <summary>
    /// The last page's button, named "Finish" (a silent run presses it through UI automation), which
    /// closes the window.
    /// </summary>
    public partial class FinishButtonPage : Page
    {
        public FinishButtonPage(SetupViewModel setupViewModel)
        {
            InitializeComponent();
            DataContext = setupViewModel;
        }
    }
}
