/*
 * Code-behind that only loads the XAML for the previous-submissions table.
 */
using System.Windows.Controls;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public partial class PreviousSubmissionsTable: UserControl
{
    public PreviousSubmissionsTable()
    {
        InitializeComponent();
    }
}
