/*
 * Extends the WPF Expander with five dependency properties for a style or template to use: a
 * background brush for the collapsed state, a header margin, a collapsed header margin, a border
 * corner radius and a header tooltip. The class adds no logic of its own and nothing here reads
 * these values, so any effect on layout or appearance comes from the template that binds to them.
 * Every property defaults to its type's default: null, zero thickness or zero radius.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF.SidebarExpander
{
    public class SidebarExpander : Expander
    {
        /// <summary>
        /// Defaults to null, so no collapsed background is supplied until one is set.
        /// </summary>
        public static readonly DependencyProperty CollapsedBackgroundProperty = DependencyProperty.Register(
            nameof(CollapsedBackground), typeof(Brush), typeof(SidebarExpander),
            new PropertyMetadata(default(Brush)));

        public Brush CollapsedBackground
        {
            get => (Brush)GetValue(CollapsedBackgroundProperty);
            set => SetValue(CollapsedBackgroundProperty, value);
        }

        /// <summary>
        /// Both margin properties default to zero on every side.
        /// </summary>
        public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register(
            nameof(HeaderMargin), typeof(Thickness), typeof(SidebarExpander),
            new PropertyMetadata(default(Thickness)));

        public Thickness HeaderMargin
        {
            get => (Thickness)GetValue(HeaderMarginProperty);
            set => SetValue(HeaderMarginProperty, value);
        }

        public static readonly DependencyProperty CollapsedHeaderMarginProperty = DependencyProperty.Register(
            nameof(CollapsedHeaderMargin), typeof(Thickness), typeof(SidebarExpander),
            new PropertyMetadata(default(Thickness)));

        public Thickness CollapsedHeaderMargin
        {
            get => (Thickness)GetValue(CollapsedHeaderMarginProperty);
            set => SetValue(CollapsedHeaderMarginProperty, value);
        }

        /// <summary>
        /// Defaults to zero on every corner, which gives square corners unless a value is set.
        /// </summary>
        public static readonly DependencyProperty BorderCornerRadiusProperty = DependencyProperty.Register(
            nameof(BorderCornerRadius), typeof(CornerRadius), typeof(SidebarExpander),
            new PropertyMetadata(default(CornerRadius)));

        public CornerRadius BorderCornerRadius
        {
            get => (CornerRadius)GetValue(BorderCornerRadiusProperty);
            set => SetValue(BorderCornerRadiusProperty, value);
        }

        /// <summary>
        /// Typed as object so any content, such as a string or a ToolTip, can be assigned; defaults
        /// to null.
        /// </summary>
        public static readonly DependencyProperty HeaderToolTipProperty =
            DependencyProperty.Register(nameof(HeaderToolTip), typeof(object), typeof(SidebarExpander),
                new PropertyMetadata(null));

        public object HeaderToolTip
        {
            get { return this.GetValue(HeaderToolTipProperty); }
            set { this.SetValue(HeaderToolTipProperty, value); }
        }
    }
}
