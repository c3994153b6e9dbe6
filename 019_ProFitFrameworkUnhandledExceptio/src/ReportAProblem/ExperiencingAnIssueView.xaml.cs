/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

using System.Windows.Controls;

public partial class ExperiencingAnIssueView : UserControl
{
    public ExperiencingAnIssueView()
    {
        InitializeComponent();
    }
}
