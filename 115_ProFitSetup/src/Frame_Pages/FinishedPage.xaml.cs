using System.Windows;
using System.Windows.Controls;

namespace ProFit.Setup.Frame_Pages;

/// <summary>
/// Interaction logic for FinishedPage.xaml
/// </summary>
public partial class FinishedPage 
{
    /// <summary>
    /// Text for txtInstall and txtModify is not set here, so the blocks stay empty unless filled
    /// from outside.
    /// </summary>
    public FinishedPage()
    {
        InitializeComponent();
    }
}
