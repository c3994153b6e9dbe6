/*
 * Code-behind for ContextualUIPanel; all it does is load the XAML markup.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ContextualUISection
{
  public partial class ContextualUIPanel : UserControl
  {
    public ContextualUIPanel()
    {
      InitializeComponent();
    }
  }
}
