/*
 * Runs a named command whenever the mouse enters an element; the attached MouseEnterCommand string
 * is the switch, and its change callback adds or removes the single MouseEnter handler.
 */
namespace ProFit.Controls.General.WPF.Behaviors
{
  using System.Windows;
  using System.Windows.Input;

  public static class MouseEnterBehavior
  {
    public static void SetMouseEnterCommand(DependencyObject sender, string command)
    {
      sender.SetValue(MouseEnterCommandProperty, command);
    }

    public static string GetMouseEnterCommand(DependencyObject sender)
    {
      return sender.GetValue(MouseEnterCommandProperty) as string;
    }

    public static void MouseEnterCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (sender is UIElement element)
      {
        if (e.NewValue != null && e.OldValue == null)
        {
          element.MouseEnter += UIElement_MouseEnter;
        }
        else if (e.NewValue == null && e.OldValue != null)
        {
          element.MouseEnter -= UIElement_MouseEnter;
        }
      }
    }

    public static DependencyProperty MouseEnterCommandProperty =
        DependencyProperty.RegisterAttached("MouseEnterCommand", typeof(string), typeof(MouseEnterBehavior), new PropertyMetadata(MouseEnterCommandChanged));

    /// <summary>
    /// The name is read at event time rather than captured at subscription, so switching from one
    /// name to another takes effect without resubscribing; the element, not the event args, goes to
    /// Execute.
    /// </summary>
    static void UIElement_MouseEnter(object sender, MouseEventArgs e)
    {
      var command = (sender as UIElement).GetValue(MouseEnterCommandProperty) as string;
      CommandDictionary.Instance.GetCommand(command).Execute(sender);
    }

  }
}
