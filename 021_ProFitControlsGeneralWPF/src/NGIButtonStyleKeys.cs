using System.Windows;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// The keys of the button styles, and the attached property that gives a button the style a key names.
    /// </summary>
    public static class NGIButtonStyleKeys
    {
        public static readonly ComponentResourceKey AccordionSectionHeader = new ComponentResourceKey(typeof(NGIButtonStyleKeys), nameof(AccordionSectionHeader));

        public static readonly DependencyProperty NGIButtonStyleKeyProperty =
            DependencyProperty.RegisterAttached("NGIButtonStyleKey", typeof(object), typeof(NGIButtonStyleKeys), new PropertyMetadata(null, NGIStyleKeyHelper.ApplyStyleKey));

        public static object GetNGIButtonStyleKey(DependencyObject element) => element.GetValue(NGIButtonStyleKeyProperty);

        public static void SetNGIButtonStyleKey(DependencyObject element, object value) => element.SetValue(NGIButtonStyleKeyProperty, value);
    }
}
