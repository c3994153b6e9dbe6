/*
 * Multi-value converter that picks a cell's background brush from bound flags: values[0] selected,
 * values[1] enabled, and an optional values[2] hover-selected-only. Precedence is disabled, then
 * hover-selected-only, then selected, then normal. The chosen brush goes through ModifyBrush with
 * its matching modifier, and non-bool input or any exception yields a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.TableView
{
    public class SelectedToBrushConverter : IMultiValueConverter
    {
        /// <summary>
        /// Brushes and modifiers are settable properties, so markup can override the constructor
        /// defaults.
        /// </summary>
        public Brush SelectedBrush { get; set; }
        public Brush HoverSelectedOnlyBrush { get; set; }

        public Brush NormalBrush { get; set; }
        public Brush DisabledBrush { get; set; }

        /// <summary>
        /// Modifiers scale the RGB channels of a solid brush; NaN leaves the brush unchanged.
        /// </summary>
        public double SelectedBrush_Modifier { get; set; }
        public double HoverSelectedOnlyBrush_Modifier { get; set; }

        public double NormalBrush_Modifier { get; set; }
        public double DisabledBrush_Modifier { get; set; }

        public SelectedToBrushConverter()
        {
            SelectedBrush = new SolidColorBrush(Color.FromArgb(0x60, 0x40, 0x40, 0x80));
            HoverSelectedOnlyBrush = new SolidColorBrush(Color.FromArgb(0x38, 0x40, 0x40, 0x80));

            NormalBrush = new SolidColorBrush(Color.FromArgb(0x18, 0x40, 0x40, 0x80));
            DisabledBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xC0, 0xC0, 0xC0));

            // With NaN defaults, every brush is returned as a plain clone unless a modifier is
            // set.
            NormalBrush_Modifier = DisabledBrush_Modifier = double.NaN;
            HoverSelectedOnlyBrush_Modifier = SelectedBrush_Modifier = double.NaN;
        }

        public virtual object Convert(object[] values, Type targetType,
                                      object parameter, CultureInfo culture)
        {
            try
            {
                // Fewer than two values throws on indexing, and the catch below turns that into
                // transparent; non-bool values, such as an unset binding, also give transparent.
                if (!(values[0] is bool) || !(values[1] is bool))
                {
                    return new SolidColorBrush(Colors.Transparent);
                }

                bool selected = (bool)values[0];
                bool enabled = (bool)values[1];

                bool? hoverSelectedOnly = null;
                // The third value is read only when exactly three values arrive; with any other
                // count, the hover state stays null and is ignored.
                if (values.GetLength(0) == 3)
                {
                    if (!(values[2] is bool))
                    {
                        return new SolidColorBrush(Colors.Transparent);
                    }
                    hoverSelectedOnly = (bool)values[2];
                }

                if (!enabled)
                {
                    return ModifyBrush(DisabledBrush, DisabledBrush_Modifier);
                }

                // The hover-only state outranks selection: selected, enabled and hover all true
                // give HoverSelectedOnlyBrush.
                if (hoverSelectedOnly != null && (bool)hoverSelectedOnly)
                {
                    return ModifyBrush(HoverSelectedOnlyBrush,
                                       HoverSelectedOnlyBrush_Modifier);
                }

                if (selected)
                {
                    return ModifyBrush(SelectedBrush, SelectedBrush_Modifier);
                }

                return ModifyBrush(NormalBrush, NormalBrush_Modifier);

            }
            catch
            {
                return new SolidColorBrush(Colors.Transparent);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The result is always a new brush, never the shared property instance, and non-solid
        /// brushes ignore the modifier. Example: with modifier 1.5, R=128 becomes 192, G=200
        /// becomes 300 and is clamped to 255, and alpha is kept; the byte cast truncates, so 3 ×
        /// 0.5 = 1.5 becomes 1.
        /// </summary>
        private Brush ModifyBrush(Brush brush, double modifier)
        {
            if (!(brush is SolidColorBrush) || double.IsNaN(modifier))
            {
                return brush.Clone();
            }

            SolidColorBrush scBrush = (SolidColorBrush)brush;

            byte r = (byte)Math.Max(0, Math.Min(255, scBrush.Color.R * modifier));
            byte g = (byte)Math.Max(0, Math.Min(255, scBrush.Color.G * modifier));
            byte b = (byte)Math.Max(0, Math.Min(255, scBrush.Color.B * modifier));

            return new SolidColorBrush(Color.FromArgb(scBrush.Color.A, r, g, b));
        }
    }
}
