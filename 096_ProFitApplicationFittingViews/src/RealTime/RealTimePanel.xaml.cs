namespace ProFit.Application.FittingViews.RealTime {
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RealTimePanel.
    /// </summary>
    public partial class RealTimePanel : UserControl {
        /// <summary>
        /// Initializes an instance of the <see cref="RealTimePanel"/> class.
        /// </summary>
        public RealTimePanel() {
            // InitializeComponent loads the XAML for this panel; its content exists only after
            // this call.
            InitializeComponent();
        }
    }
}
