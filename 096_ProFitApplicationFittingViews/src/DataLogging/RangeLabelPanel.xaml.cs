/*
 * Code-behind for a user control. Its constructor only loads the XAML-defined content through
 * InitializeComponent and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Interaction logic for RangeLabelPanel.xaml
    /// </summary>
    public partial class RangeLabelPanel : UserControl
    {
        public RangeLabelPanel()
        {
            this.InitializeComponent();
        }
    }
}
