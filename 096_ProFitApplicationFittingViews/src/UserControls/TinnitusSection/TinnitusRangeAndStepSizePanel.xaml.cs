/*
 * Code-behind for the tinnitus range and step-size panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.TinnitusSection
{
  /// <summary>
  /// Interaction logic for TinnitusRangeAndStepSizePanel.xaml
  /// </summary>
  public partial class TinnitusRangeAndStepSizePanel : UserControl
  {
    public TinnitusRangeAndStepSizePanel()
    {
      this.InitializeComponent();
    }
  }
}
