/*
 * Code-behind for the Expert Assistant view plus a converter that decides when a message area is
 * shown. The view class only loads its XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ProFit.Application.FittingViews.ExpertAssistant;

namespace ProFit.Application.FittingViews.ExpertAssistant
{
  /// <summary>
  /// Interaction logic for ExpertAssistantView.xaml
  /// </summary>
  public partial class ExpertAssistantView : UserControl
  {
    public ExpertAssistantView()
    {
      InitializeComponent();
    }
  }

  public class ChangesAppliedVisibilityConverter : System.Windows.Data.IMultiValueConverter
  {
    /// <summary>
    /// Visible when no action is selected, an apply is running, or ErrorMessage is non-empty;
    /// otherwise Hidden, which keeps its layout space. A non-bool first value returns UnsetValue.
    /// Example: [false, true, ""] gives Hidden; [false, false, ""] gives Visible.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Assumed order is
      // [(bool) isApplying, (bool?) ActionSelected, (string) ErrorMessage]
      if (!(values[0] is Boolean isApplying))
      {
        return DependencyProperty.UnsetValue;
      }

      Boolean showMessage = false;
    
      // The first condition is negated but it just makes the rest more readable.
      Boolean noErrorMessage;
      String errorMessage;

      // A null or non-bool second value is ignored, so it alone never shows the message.
      if (values[1] is Boolean actionSelected)
      {
        noErrorMessage = !actionSelected;
        showMessage |= noErrorMessage;
      }
      errorMessage = (String)values[2];

      if (showMessage || isApplying || !String.IsNullOrEmpty(errorMessage))
      {
        return Visibility.Visible;
      }

      return Visibility.Hidden;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
