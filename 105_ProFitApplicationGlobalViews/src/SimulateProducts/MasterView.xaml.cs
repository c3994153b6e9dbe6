using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    /// <summary>
    /// Interaction logic for MasterView.xaml
    /// </summary>
    public partial class MasterView : UserControl
    {
        /// <summary>
        /// View only; no logic beyond XAML initialization.
        /// </summary>
        public MasterView()
        {
            this.InitializeComponent();
        }
    }
}
