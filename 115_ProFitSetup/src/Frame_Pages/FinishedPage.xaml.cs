using System.Windows;
using System.Windows.Controls;

namespace ProFit.Setup.Frame_Pages;

/// <summary>
/// Interaction logic for FinishedPage.xaml
/// </summary>
public partial class FinishedPage 
{
    /// <summary>
    /// The texts and the check mark show by the result flags of the DataContext (SetupViewModel).
    /// </summary>
    public FinishedPage()
    {
        InitializeComponent();
    }
}
