namespace ProFit.Application.FittingViews.Cros
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CrosView.xaml
    /// </summary>
    public partial class CrosView : UserControl
    {
        /// <summary>
        /// Default constructor initializes the component.
        /// </summary>
        public CrosView()
        {
            // This loads the XAML, which contains only an empty grid.
            this.InitializeComponent();
        }
    }
}
