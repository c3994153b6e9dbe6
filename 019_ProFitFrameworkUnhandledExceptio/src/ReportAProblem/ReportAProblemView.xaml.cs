using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

/// <summary>
/// View for displaying the Report a Problem data collection workflow.
/// </summary>
public partial class ReportAProblemView : UserControl
{
    public ReportAProblemView()
    {
        // Code-behind only loads the XAML.
        InitializeComponent();
    }
}
