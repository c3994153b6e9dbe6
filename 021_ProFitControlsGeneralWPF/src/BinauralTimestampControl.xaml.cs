using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Interaction logic for BinauralTimestampControl.xaml
    /// </summary>
    public partial class BinauralTimestampControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Its XAML declares no content.
        /// </summary>
        public BinauralTimestampControl()
        {
            InitializeComponent();
        }
    }
}
