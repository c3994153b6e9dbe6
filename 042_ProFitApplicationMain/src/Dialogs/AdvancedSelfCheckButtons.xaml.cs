using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs;

/// <summary>
/// Interaction logic for AdvancedSelfCheckButtons.xaml
/// </summary>
public partial class AdvancedSelfCheckButtons : UserControl
{
    /// <summary>
    /// Code-behind for the begin/cancel and close button row.
    /// </summary>
    public AdvancedSelfCheckButtons()
    {
        InitializeComponent();
    }
}
