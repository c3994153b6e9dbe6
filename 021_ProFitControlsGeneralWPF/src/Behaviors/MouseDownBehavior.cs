/*
 * Lets XAML bind an element's MouseDown to a command chosen by name. Setting the attached
 * MouseDownCommand string hooks the event, and each press looks that name up in
 * CommandDictionary.Instance and executes the command with the element as its parameter.
 */
namespace ProFit.Controls.General.WPF.Behaviors
{
  using System.Windows;
  using System.Windows.Input;

  public static class MouseDownBehavior
  {
    public static void SetMouseDownCommand(DependencyObject sender, string command)
    {
      sender.SetValue(MouseDownCommandProperty, command);
    }

    public static string GetMouseDownCommand(DependencyObject sender)
    {
      return sender.GetValue(MouseDownCommandProperty) as string;
    }

    /// <summary>
    /// Hooks the handler only when the name goes from null to a value and unhooks it only when it
    /// returns to null, so renaming keeps one subscription.
    /// </summary>
    public static void MouseDownCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (sender is UIElement element)
      {
        if (e.NewValue != null && e.OldValue == null)
        {
          element.MouseDown += UIElement_MouseDown;
        }
        else if (e.NewValue == null && e.OldValue != null)
        {
          element.MouseDown -= UIElement_MouseDown;
        }
      }
    }

    public static DependencyProperty MouseDownCommandProperty =
        DependencyProperty.RegisterAttached("MouseDownCommand", typeof(string), typeof(MouseDownBehavior), new PropertyMetadata(MouseDownCommandChanged));

    static void UIElement_MouseDown(object sender, MouseEventArgs e)
    {
      var command = (sender as UIElement).GetValue(MouseDownCommandProperty) as string;
      CommandDictionary.Instance.GetCommand(command).Execute(sender);
    }
  }
}
