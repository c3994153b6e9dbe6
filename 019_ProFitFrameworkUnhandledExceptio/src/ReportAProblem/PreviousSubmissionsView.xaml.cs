/*
 * Code-behind that only loads the XAML for the previous-submissions step.
 */
using System.Windows.Controls;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public partial class PreviousSubmissionsView : UserControl
{ 
    public PreviousSubmissionsView()
    {
        InitializeComponent();
    }
}
