using System.Windows;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Gives an element the style its attached style key names, as a resource reference, so that the style follows
    /// the resource dictionaries; a key no dictionary holds leaves the element's own style.
    /// </summary>
    internal static class NGIStyleKeyHelper
    {
        internal static void ApplyStyleKey(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && e.NewValue != null)
            {
                element.SetResourceReference(FrameworkElement.StyleProperty, e.NewValue);
            }
        }
    }
}
