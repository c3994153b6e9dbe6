/*
 * Defines an application-wide routed Refresh command that is also triggered by Ctrl+R, so any view
 * can bind and handle the same shared instance.
 */
using System.Windows;
using System.Windows.Input;

namespace ProFit.Application.TechnicalToolbox
{
    public static class CustomCommands
    {
        static CustomCommands()
        {
            // Static constructor runs before the first access to Refresh, so the readonly field is
            // never seen unset.
            Refresh = new RoutedUICommand("Refresh", "Refresh", typeof(CustomCommands), new InputGestureCollection {
                new KeyGesture(Key.R, ModifierKeys.Control)
            });
        }

        public static readonly RoutedUICommand Refresh;
    }
}
