using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Interaction logic for RecoveryControl.xaml
    /// </summary>

    public partial class RecoveryControl : UserControl
    {
        /// <summary>
        /// Loads the layout defined in RecoveryControl.xaml; the control keeps no state of its own.
        /// </summary>
        public RecoveryControl()
        {
            InitializeComponent();
        }
    }
}
