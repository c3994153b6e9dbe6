using System.Windows;

namespace ProFit.Framework.Components.Accessibility
{
    /// <summary>
    /// Automation settings of this program's own, beside WPF's: ControlTypeXPath, the path by which UI automation
    /// finds the element through the control type enclosing it.
    /// </summary>
    public static class AutomationProperties
    {
        public static readonly DependencyProperty ControlTypeXPathProperty =
            DependencyProperty.RegisterAttached("ControlTypeXPath", typeof(string), typeof(AutomationProperties), new PropertyMetadata(null));

        public static string GetControlTypeXPath(DependencyObject element) => (string)element.GetValue(ControlTypeXPathProperty);

        public static void SetControlTypeXPath(DependencyObject element, string value) => element.SetValue(ControlTypeXPathProperty, value);
    }
}
