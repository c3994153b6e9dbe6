/*
 * Code-behind for a UserControl whose constructor only loads its XAML markup and adds no other
 * logic or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.FittingReport;

/// <summary>
/// Interaction logic for FittingReportAutoRealEarGraphView.xaml
/// </summary>
public partial class FittingReportAutoRealEarGraphView : UserControl
{
    public FittingReportAutoRealEarGraphView()
    {
        InitializeComponent();
    }
}
