/*
 * Code-behind for a user control that only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for IndicatorConflictResolutionView.xaml
    /// </summary>
    public partial class IndicatorConflictResolutionView : UserControl
    {
        public IndicatorConflictResolutionView()
        {
            InitializeComponent();
        }
    }
}
