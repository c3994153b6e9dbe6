/*
 * Code-behind for a wait animation user control; construction only loads the content defined in
 * its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews
{
  public partial class WaitAnimationControl : UserControl
  {
    #region Constructors
    public WaitAnimationControl()
    {
      this.InitializeComponent();
    }
    #endregion
  }
}
