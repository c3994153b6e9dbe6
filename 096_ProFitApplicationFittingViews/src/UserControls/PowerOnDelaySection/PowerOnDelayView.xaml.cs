using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.PowerOnDelaySection
{
  /// <summary>
  /// Interaction logic for PowerOnDelayView.xaml
  /// </summary>
  public partial class PowerOnDelayView : UserControl
  {
    /// <summary>
    /// Code-behind for the power-on delay view; it only loads the markup.
    /// </summary>
    public PowerOnDelayView()
    {
      this.InitializeComponent();
    }
  }
}
