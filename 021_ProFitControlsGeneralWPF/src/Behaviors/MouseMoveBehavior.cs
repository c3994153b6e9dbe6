/*
 * Maps every MouseMove an element receives to a command named by the attached MouseMoveCommand
 * string, found through CommandDictionary.Instance.
 */
namespace ProFit.Controls.General.WPF.Behaviors
{
  using System.Windows;
  using System.Windows.Input;

  public static class MouseMoveBehavior
  {
    public static void SetMouseMoveCommand(DependencyObject sender, string command)
    {
      sender.SetValue(MouseMoveCommandProperty, command);
    }

    public static string GetMouseMoveCommand(DependencyObject sender)
    {
      return sender.GetValue(MouseMoveCommandProperty) as string;
    }

    /// <summary>
    /// Only transitions to and from null change the subscription, which keeps one handler per
    /// element however often the name is reassigned.
    /// </summary>
    public static void MouseMoveCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (sender is UIElement element)
      {
        if (e.NewValue != null && e.OldValue == null)
        {
          element.MouseMove += UIElement_MouseMove;
        }
        else if (e.NewValue == null && e.OldValue != null)
        {
          element.MouseMove -= UIElement_MouseMove;
        }
      }
    }

    public static DependencyProperty MouseMoveCommandProperty =
        DependencyProperty.RegisterAttached("MouseMoveCommand", typeof(string), typeof(MouseMoveBehavior), new PropertyMetadata(MouseMoveCommandChanged));

    /// <summary>
    /// Runs for each move event, so the command executes many times during one drag; it receives
    /// the element as its parameter.
    /// </summary>
    static void UIElement_MouseMove(object sender, MouseEventArgs e)
    {
      var command = (sender as UIElement).GetValue(MouseMoveCommandProperty) as string;
      CommandDictionary.Instance.GetCommand(command).Execute(sender);
    }
  }
}
