namespace ProFit.Application.FittingViews.FittingGraphs
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CautionRegion.xaml
    /// </summary>
    public partial class CautionRegion : UserControl
    {
        /// <summary>
        /// Loads the caution shading from its XAML; this is a plain UserControl rather than a graph
        /// panel.
        /// </summary>
        public CautionRegion()
        {
            InitializeComponent();
        }
    }
}
