/*
 * Registers two attached properties for buttons. LabelFormatString puts its value straight into a
 * ContentControl's Content, with no formatting done here, and does nothing on other elements.
 * ToolTipSwitchingBehavior maps its enum onto ToolTipService.ShowOnDisabled. Both act only from
 * their change callbacks.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Settings views attach to their buttons: the label a button shows, and whether its tooltip shows while the button
    /// is disabled.
    /// </summary>
    public static class NGIButtonAttachedProperties
    {
        public static readonly DependencyProperty LabelFormatStringProperty =
            DependencyProperty.RegisterAttached("LabelFormatString", typeof(string), typeof(NGIButtonAttachedProperties), new PropertyMetadata(null, OnLabelFormatStringChanged));

        /// <summary>
        /// The default Disable never raises the callback. An element that never sets this property
        /// keeps whatever ShowOnDisabled it already had, rather than being set to false.
        /// </summary>
        public static readonly DependencyProperty ToolTipSwitchingBehaviorProperty =
            DependencyProperty.RegisterAttached("ToolTipSwitchingBehavior", typeof(ToolTipSwitchingBehavior), typeof(NGIButtonAttachedProperties),
                new PropertyMetadata(ToolTipSwitchingBehavior.Disable, OnToolTipSwitchingBehaviorChanged));

        public static string GetLabelFormatString(DependencyObject element) => (string)element.GetValue(LabelFormatStringProperty);

        public static void SetLabelFormatString(DependencyObject element, string value) => element.SetValue(LabelFormatStringProperty, value);

        public static ToolTipSwitchingBehavior GetToolTipSwitchingBehavior(DependencyObject element) => (ToolTipSwitchingBehavior)element.GetValue(ToolTipSwitchingBehaviorProperty);

        public static void SetToolTipSwitchingBehavior(DependencyObject element, ToolTipSwitchingBehavior value) => element.SetValue(ToolTipSwitchingBehaviorProperty, value);

        private static void OnLabelFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl control)
            {
                // A null value, for example after the property is cleared, empties the content.
                control.Content = e.NewValue;
            }
        }

        private static void OnToolTipSwitchingBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only Enable gives true; every other value turns off showing the tooltip on a
            // disabled element.
            ToolTipService.SetShowOnDisabled(d, (ToolTipSwitchingBehavior)e.NewValue == ToolTipSwitchingBehavior.Enable);
        }
    }
}
