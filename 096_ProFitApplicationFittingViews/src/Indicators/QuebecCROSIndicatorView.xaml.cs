/*
 * Code-behind for the Quebec CROS indicator view that only loads its XAML-defined content.
 */
using ProFit.Controls.General.WPF;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for QuebecCROSIndicatorView.xaml
    /// </summary>
    public partial class QuebecCROSIndicatorView : UserControl
    {
        public QuebecCROSIndicatorView()
        {
            InitializeComponent();
        }

    }
}
