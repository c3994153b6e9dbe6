using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FittingSummary
{
    /// <summary>
    /// Interaction logic for MulticurveView.xaml
    /// </summary>
    public partial class MulticurveView : UserControl
    {
        /// <summary>
        /// Builds the memory tab buttons and the separator declared in the XAML.
        /// </summary>
        public MulticurveView()
        {
            InitializeComponent();
        }
    }
}
