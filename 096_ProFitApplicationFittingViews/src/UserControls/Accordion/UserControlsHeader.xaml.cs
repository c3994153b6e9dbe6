/*
 * Code-behind for the toggle button used as the accordion header; it only loads its XAML.
 */
using System.Windows.Controls.Primitives;

namespace ProFit.Application.FittingViews.UserControls.Accordion
{
  /// <summary>
  /// Interaction logic for UserControlsHeader.xaml.
  /// </summary>
  public partial class UserControlsHeader : ToggleButton
  {
    public UserControlsHeader()
    {
      this.InitializeComponent();
    }
  }
}
