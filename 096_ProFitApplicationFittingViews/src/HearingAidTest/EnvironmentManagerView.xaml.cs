/*
 * Code-behind for a WPF user control whose only logic is loading its XAML content on construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using ProFit.Application.FittingLogicCore;
using ProFit.DataTracking;

namespace ProFit.Application.FittingViews.HearingAidTest;

public partial class EnvironmentManagerView : UserControl
{
    public EnvironmentManagerView() {
        InitializeComponent();
    }
}
