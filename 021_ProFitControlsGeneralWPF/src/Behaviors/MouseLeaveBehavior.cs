/*
 * Executes a command looked up by name in CommandDictionary.Instance each time the mouse leaves an
 * element carrying the attached MouseLeaveCommand string.
 */
namespace ProFit.Controls.General.WPF.Behaviors
{
  using System.Windows;
  using System.Windows.Input;

  public static class MouseLeaveBehavior
  {
    public static void SetMouseLeaveCommand(DependencyObject sender, string command)
    {
      sender.SetValue(MouseLeaveCommandProperty, command);
    }

    public static string GetMouseLeaveCommand(DependencyObject sender)
    {
      return sender.GetValue(MouseLeaveCommandProperty) as string;
    }

    /// <summary>
    /// Subscribes on the null-to-name change and unsubscribes on the name-to-null change; a change
    /// between two names touches nothing, since the handler rereads the property.
    /// </summary>
    public static void MouseLeaveCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (sender is UIElement element)
      {
        if (e.NewValue != null && e.OldValue == null)
        {
          element.MouseLeave += UIElement_MouseLeave;
        }
        else if (e.NewValue == null && e.OldValue != null)
        {
          element.MouseLeave -= UIElement_MouseLeave;
        }
      }
    }

    public static DependencyProperty MouseLeaveCommandProperty =
        DependencyProperty.RegisterAttached("MouseLeaveCommand", typeof(string), typeof(MouseLeaveBehavior), new PropertyMetadata(MouseLeaveCommandChanged));

    /// <summary>
    /// The element is handed to Execute as the command parameter; the mouse arguments are not
    /// forwarded.
    /// </summary>
    static void UIElement_MouseLeave(object sender, MouseEventArgs e)
    {
      var command = (sender as UIElement).GetValue(MouseLeaveCommandProperty) as string;
      CommandDictionary.Instance.GetCommand(command).Execute(sender);
    }
  }
}
