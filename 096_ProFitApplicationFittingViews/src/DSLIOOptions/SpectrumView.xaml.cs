/*
 * Code-behind of a spectrum table control. It exposes three Style dependency properties, for the
 * header, the values and the border, so a parent can style those parts; the wrapper properties
 * only read and write them.
 */
using ProFit.Controls.General.WPF;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public partial class SpectrumView : UserControl
    {
        public SpectrumView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so each style is null until it is set.
        /// </summary>
        public static DependencyProperty HeaderStyleProperty = DependencyProperty.Register("HeaderStyle", typeof(Style), typeof(SpectrumView));

        public static DependencyProperty ValueStyleProperty = DependencyProperty.Register("ValueStyle", typeof(Style), typeof(SpectrumView));

        public static DependencyProperty BorderStyleProperty = DependencyProperty.Register("BorderStyle", typeof(Style), typeof(SpectrumView));

        public Style HeaderStyle
        {
            get => (Style)GetValue(HeaderStyleProperty);
            set => SetValue(HeaderStyleProperty, value);
        }

        public Style BorderStyle
        {
            get => (Style)GetValue(BorderStyleProperty);
            set => SetValue(BorderStyleProperty, value);
        }

        public Style ValueStyle
        {
            get => (Style)GetValue(ValueStyleProperty);
            set => SetValue(ValueStyleProperty, value);
        }
    }
}
