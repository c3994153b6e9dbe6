using System.Windows.Controls;

namespace ProFit.Setup.Frame_Pages
{
    /// <summary>
    /// The billboard shown while the install runs; it is blank.
    /// </summary>
    public partial class AdvertisementPage : Page
    {
        public AdvertisementPage()
        {
            InitializeComponent();
        }
    }
}
