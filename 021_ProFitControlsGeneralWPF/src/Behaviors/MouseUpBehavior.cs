/*
 * Executes a command named by the attached MouseUpCommand string when a mouse button is released
 * over the element, resolving the name through CommandDictionary.Instance.
 */
namespace ProFit.Controls.General.WPF.Behaviors
{
  using System.Windows;
  using System.Windows.Input;

  public static class MouseUpBehavior
  {
    public static void SetMouseUpCommand(DependencyObject sender, string command)
    {
      sender.SetValue(MouseUpCommandProperty, command);
    }

    public static string GetMouseUpCommand(DependencyObject sender)
    {
      return sender.GetValue(MouseUpCommandProperty) as string;
    }

    /// <summary>
    /// Adds the handler when a name first appears and removes it when the name is cleared to null;
    /// other changes leave the subscription alone.
    /// </summary>
    public static void MouseUpCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (sender is UIElement element)
      {
        if (e.NewValue != null && e.OldValue == null)
        {
          element.MouseUp += UIElement_MouseUp;
        }
        else if (e.NewValue == null && e.OldValue != null)
        {
          element.MouseUp -= UIElement_MouseUp;
        }
      }
    }

    public static DependencyProperty MouseUpCommandProperty =
        DependencyProperty.RegisterAttached("MouseUpCommand", typeof(string), typeof(MouseUpBehavior), new PropertyMetadata(MouseUpCommandChanged));

    /// <summary>
    /// MouseEventArgs fits the MouseButtonEventHandler delegate because MouseButtonEventArgs
    /// derives from it.
    /// </summary>
    static void UIElement_MouseUp(object sender, MouseEventArgs e)
    {
      var command = (sender as UIElement).GetValue(MouseUpCommandProperty) as string;
      CommandDictionary.Instance.GetCommand(command).Execute(sender);
    }
  }
}
