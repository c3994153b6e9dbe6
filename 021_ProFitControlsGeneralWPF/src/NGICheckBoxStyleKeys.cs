using System.Windows;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// The keys of the check box styles, and the attached property that gives a check box the style a key names.
    /// </summary>
    public static class NGICheckBoxStyleKeys
    {
        public static readonly ComponentResourceKey ControlPanelSwitch = new ComponentResourceKey(typeof(NGICheckBoxStyleKeys), nameof(ControlPanelSwitch));

        public static readonly DependencyProperty NGICheckBoxStyleKeyProperty =
            DependencyProperty.RegisterAttached("NGICheckBoxStyleKey", typeof(object), typeof(NGICheckBoxStyleKeys), new PropertyMetadata(null, NGIStyleKeyHelper.ApplyStyleKey));

        public static object GetNGICheckBoxStyleKey(DependencyObject element) => element.GetValue(NGICheckBoxStyleKeyProperty);

        public static void SetNGICheckBoxStyleKey(DependencyObject element, object value) => element.SetValue(NGICheckBoxStyleKeyProperty, value);
    }
}
