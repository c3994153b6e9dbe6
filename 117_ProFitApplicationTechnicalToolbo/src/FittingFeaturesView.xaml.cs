/*
 * Code-behind for the fitting features view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    public partial class FittingFeaturesView : UserControl
    {
        public FittingFeaturesView()
        {
            InitializeComponent();
        }
    }
}
