/*
 * Code-behind for a WPF user control whose constructor only builds the content defined in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    public partial class ChannelSpecificValuesView : UserControl
    {
        public ChannelSpecificValuesView()
        {
            InitializeComponent();
        }
    }
}
