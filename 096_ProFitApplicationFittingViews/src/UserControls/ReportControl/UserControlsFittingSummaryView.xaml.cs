/*
 * Code-behind for a WPF UserControl. Its constructor only loads the content defined in its XAML
 * through InitializeComponent and adds no logic.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.ReportControl;

/// <summary>
/// Interaction logic for UserControlsFittingSummaryView.xaml
/// </summary>
public partial class UserControlsFittingSummaryView : UserControl
{
    public UserControlsFittingSummaryView()
    {
        InitializeComponent();
    }
}
