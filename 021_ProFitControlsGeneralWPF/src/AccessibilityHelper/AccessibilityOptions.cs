/*
 * Declares four attached properties that views set on their elements. IsDialog and Include only
 * store a bool, false by default, for other code to read through their getters. ListboxName and
 * ListItemName share one change callback, which copies the new name into AutomationProperties.Name
 * of the same element. The name the automation tree reports therefore follows whichever of the two
 * was set last.
 */
using System.Windows;

namespace ProFit.Controls.General.WPF.AccessibilityHelper
{
    /// <summary>
    /// Accessibility settings views attach to their elements: whether an element is a dialog, whether it is included
    /// in the accessibility tree, and the names screen readers announce for a list box and its items (given to the
    /// element's automation name).
    /// </summary>
    public static class AccessibilityOptions
    {
        /// <summary>
        /// There is no change callback, so setting this alters nothing by itself; the value is only
        /// read back through GetIsDialog.
        /// </summary>
        public static readonly DependencyProperty IsDialogProperty =
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(AccessibilityOptions), new PropertyMetadata(false));

        /// <summary>
        /// Like IsDialog, this is stored only and stays false unless set.
        /// </summary>
        public static readonly DependencyProperty IncludeProperty =
            DependencyProperty.RegisterAttached("Include", typeof(bool), typeof(AccessibilityOptions), new PropertyMetadata(false));

        /// <summary>
        /// WPF runs the callback only when the value actually changes, so setting the same name
        /// twice writes the automation name once.
        /// </summary>
        public static readonly DependencyProperty ListboxNameProperty =
            DependencyProperty.RegisterAttached("ListboxName", typeof(string), typeof(AccessibilityOptions), new PropertyMetadata(null, OnNameChanged));

        public static readonly DependencyProperty ListItemNameProperty =
            DependencyProperty.RegisterAttached("ListItemName", typeof(string), typeof(AccessibilityOptions), new PropertyMetadata(null, OnNameChanged));

        public static bool GetIsDialog(DependencyObject element) => (bool)element.GetValue(IsDialogProperty);

        public static void SetIsDialog(DependencyObject element, bool value) => element.SetValue(IsDialogProperty, value);

        public static bool GetInclude(DependencyObject element) => (bool)element.GetValue(IncludeProperty);

        public static void SetInclude(DependencyObject element, bool value) => element.SetValue(IncludeProperty, value);

        public static string GetListboxName(DependencyObject element) => (string)element.GetValue(ListboxNameProperty);

        public static void SetListboxName(DependencyObject element, string value) => element.SetValue(ListboxNameProperty, value);

        public static string GetListItemName(DependencyObject element) => (string)element.GetValue(ListItemNameProperty);

        public static void SetListItemName(DependencyObject element, string value) => element.SetValue(ListItemNameProperty, value);

        /// <summary>
        /// A null name, as when the property is cleared, writes an empty string. The write also
        /// replaces any AutomationProperties.Name that was set directly on the element.
        /// </summary>
        private static void OnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Automation.AutomationProperties.SetName(d, e.NewValue as string ?? string.Empty);
        }
    }
}
