using System.Windows.Controls;

namespace ProFit.Setup.Frame_Pages
{
    /// <summary>
    /// The buttons while the install runs: Cancel only, routed to the window's cancel command, which
    /// disables the button named "Cancel".
    /// </summary>
    public partial class CancelButtonPage : Page
    {
        public CancelButtonPage()
        {
            InitializeComponent();
        }
    }
}
