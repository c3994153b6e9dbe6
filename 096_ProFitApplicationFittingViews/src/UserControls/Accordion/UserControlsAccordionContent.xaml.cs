/*
 * Code-behind for the accordion content view. Clicking an automation text block flips the
 * IsSelected flag of the IBooleanAdjustmentViewModel it is bound to, so the text works like the
 * checkbox it labels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.UserControls.Accordion
{
  public partial class UserControlsAccordionContent
  {
    public UserControlsAccordionContent()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Nothing changes unless the clicked element is enabled, its DataContext is an
    /// IBooleanAdjustmentViewModel, and that view model is enabled. If any check fails, the click
    /// is ignored.
    /// </summary>
    private void AutomationTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
    {
      var textBlock = sender as FrameworkElement;
      if (textBlock.IsEnabled)
      {
        if (textBlock.DataContext is IBooleanAdjustmentViewModel adjustmentViewModel)
        {
          if (adjustmentViewModel.IsEnabled)
          {
            adjustmentViewModel.IsSelected = !adjustmentViewModel.IsSelected;
          }
        }
      }
    }
  }
}
