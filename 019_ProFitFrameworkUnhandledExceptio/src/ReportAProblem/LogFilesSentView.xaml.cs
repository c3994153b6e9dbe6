/*
 * Code-behind that only loads the XAML for the log-files-sent step.
 */
using System.Windows.Controls;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public partial class LogFilesSentView : UserControl
{ 
    public LogFilesSentView()
    {
        InitializeComponent();
    }
}
