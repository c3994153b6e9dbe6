/*
 * Code-behind for the composite indicator view; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Indicators
{
    public partial class CompositeIndicatorView : UserControl
    {
        public CompositeIndicatorView()
        {
            this.InitializeComponent();
        }
    }
}
