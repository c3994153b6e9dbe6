using System.Windows.Controls;

namespace ProFit.Setup.Frame_Pages
{
    /// <summary>
    /// The billboard shown while the install runs; no file gives its content, so it is blank. Written
    /// from its caller, SetupViewModel.
    /// </summary>
    public partial class AdvertisementPage : Page
    {
        public AdvertisementPage()
        {
            InitializeComponent();
        }
    }
}
