using System.Windows;
using System.Windows.Input;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// The cursor an element shows while no wait is in progress. The
    /// wait cursor itself shows over every element through <see cref="ApplicationCursorManager"/>'s Mouse.OverrideCursor,
    /// so setting the default cursor sets the element's own cursor.
    /// </summary>
    public static class CursorWaitManager
    {
        public static readonly DependencyProperty DefaultCursorProperty =
            DependencyProperty.RegisterAttached("DefaultCursor", typeof(Cursor), typeof(CursorWaitManager),
                new PropertyMetadata(null, OnDefaultCursorChanged));

        public static Cursor GetDefaultCursor(DependencyObject element) => (Cursor)element.GetValue(DefaultCursorProperty);

        public static void SetDefaultCursor(DependencyObject element, Cursor value) => element.SetValue(DefaultCursorProperty, value);

        private static void OnDefaultCursorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                element.Cursor = (Cursor)e.NewValue;
            }
        }
    }
}
