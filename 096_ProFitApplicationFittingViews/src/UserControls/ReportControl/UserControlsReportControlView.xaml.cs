/*
 * Code-behind for a WPF UserControl. Its constructor only loads the XAML-defined content through
 * InitializeComponent and adds no behaviour.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.ReportControl;

/// <summary>
/// Interaction logic for UserControlsReportControlView.xaml
/// </summary>
public partial class UserControlsReportControlView : UserControl
{
    public UserControlsReportControlView()
    {
        InitializeComponent();
    }
}
