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
        /// Its XAML shows the BinauralTimestampViewModel it is given as DataContext.
        /// </summary>
        public BinauralTimestampControl()
        {
            InitializeComponent();
        }
    }
}
