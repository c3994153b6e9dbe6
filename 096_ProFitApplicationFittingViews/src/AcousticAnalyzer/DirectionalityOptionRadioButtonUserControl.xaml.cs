using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Presents a directionality option control for a given side.
    /// </summary>
    public partial class DirectionalityOptionRadioButtonUserControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DirectionalityOptionRadioButtonUserControl()
        {
            // Loads the XAML layout for the directionality option.
            InitializeComponent();
        }
    }
}
