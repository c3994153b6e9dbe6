/*
 * Adds an attached HasFocus property that gives a FrameworkElement keyboard focus when the value
 * changes to true. Focus is pushed only on a change, and losing focus never resets the value, so
 * to refocus it must go back to false and then to true again.
 */
using System.Windows;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF.Behaviors
{
    public static class SetFocusBehavior
    {
        public static readonly DependencyProperty HasFocusProperty =
        DependencyProperty.RegisterAttached("HasFocus", typeof(bool), typeof(SetFocusBehavior),
        new UIPropertyMetadata(OnHasFocusChanged));

        public static bool GetHasFocus(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(HasFocusProperty);
        }

        public static void SetHasFocus(DependencyObject depObj, bool close)
        {
            depObj.SetValue(HasFocusProperty, close);
        }

        private static void OnHasFocusChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var control = depObj as FrameworkElement;
            // Elements that are not FrameworkElements are ignored, and a change to false does
            // nothing.
            if (null != control && (bool)e.NewValue)
                Keyboard.Focus(control);
        }
    }
}
