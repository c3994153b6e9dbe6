/*
 * Code-behind for a WPF UserControl. Its constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.VolumeControlSection;

/// <summary>
/// Interaction logic for VCRangeAndStepSizePanel.xaml
/// </summary>
public partial class VCRangeAndStepSizePanel : UserControl
{
    public VCRangeAndStepSizePanel()
    {
        InitializeComponent();
    }
}
