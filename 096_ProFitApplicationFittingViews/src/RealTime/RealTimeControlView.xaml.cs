namespace ProFit.Application.FittingViews.RealTime {
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RealTimeControlView.
    /// </summary>
    public partial class RealTimeControlView : UserControl {
        /// <summary>
        /// Initializes an instance of the <see cref="RealTimeControlView"/> class.
        /// </summary>
        public RealTimeControlView() {
            // InitializeComponent loads the XAML markup; named elements and bindings exist only
            // after this call returns.
            InitializeComponent();
        }
    }
}
