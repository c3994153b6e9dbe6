/*
 * Multi-value converters for XAML bindings: filling the underscore slots of a pattern string,
 * showing content by comparing a transmitter side with a displayed side, and finding an item's
 * index in a list. Each takes its inputs from the values array, falls back to a default result on
 * unexpected input, and does not support ConvertBack.
 */
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Text;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// values[0] supplies the fill characters and values[1] is the pattern; each '_' in the pattern
    /// takes the next fill character.
    /// </summary>
    public class ApplyMaskConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values!=null && values.Length == 2 && values[0] as string is {} mask && values[1] as string is {} value)
            {
                var sb = new StringBuilder();
                int maskIndex = 0;
                // The loop stops when either string runs out. Example: fill "123" and pattern
                // "A_B_" gives "A1B2", and the leftover "3" is appended to give "A1B23". With fill
                // "1" and pattern "_X_", the result is just "1", and the rest of the pattern is
                // dropped.
                for(int valueIndex = 0; maskIndex < mask.Length && valueIndex < value.Length; valueIndex++)
                {
                    if(value[valueIndex] != '_')
                    {
                        sb.Append(value[valueIndex]);
                        continue;
                    }

                    sb.Append(mask[maskIndex]);
                    maskIndex++;
                }

                if(maskIndex < mask.Length)
                {
                    sb.Append(mask.Substring(maskIndex));
                }
                return sb.ToString();
            }

            // If either entry is not a string, the first value is passed through unchanged; any
            // other array shape is returned as the array itself.
            if (values != null && values.Length == 2)
            {
                return values[0];
            }

            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class CrosXmitSideEqualsThisSide2VisibilityConverter : IMultiValueConverter
    {
        public CrosXmitSideEqualsThisSide2VisibilityConverter()
        {
            OnTrue = Visibility.Collapsed;
            OnFalse = Visibility.Visible;
        }

        public Visibility OnTrue { get; set; }

        public Visibility OnFalse { get; set; }

        /// <summary>
        /// values[0] is the transmitter side, and the displayed side comes from values[1] or else
        /// from the converter parameter. Any failed cast or missing value falls into the catch and
        /// gives Collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // determine which Side the UI is trying to display and get the XMIT side                
                if (!(values[0] is FittingSide)) return Visibility.Collapsed;

                var xmit = (FittingSide)values[0];
                FittingSide side = FittingSide.Right;


                if (values.GetLength(0) > 1)
                {
                    side = (FittingSide)values[1];
                }
                else
                {
                    side = (FittingSide)parameter;
                }

                // With the defaults (OnTrue Collapsed), matching sides give Collapsed, unless
                // CrosProperties.ShowCrosTransmitterData is set, which gives Visible. If OnTrue is
                // Visible, that same flag makes the result OnFalse.
                if (xmit == side)
                {
                    if (CrosProperties.ShowCrosTransmitterData && OnTrue == Visibility.Visible)
                        return OnFalse;

                    if (CrosProperties.ShowCrosTransmitterData && OnTrue != Visibility.Visible)
                        return Visibility.Visible;

                    return OnTrue;
                }

                return OnFalse;
            }
            catch
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    /// <summary>
    /// Accepts the list and the item in either order and returns the item's position, or UnsetValue
    /// when neither order fits.
    /// </summary>
    public class IndexOfConverter : IMultiValueConverter
    {
        public bool AddOne { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values is null || values.Count() != 2)
            {
                return DependencyProperty.UnsetValue;
            }
            object firstValue = values[0];
            object secondValue = values[1];

            // IEnumerable<object> matches only sequences of reference types through covariance, so
            // a List<int> falls through to UnsetValue.
            if (firstValue is IEnumerable<object> enumerable
                && !(secondValue is null)
                && IsEnumerableOfSameType(enumerable, secondValue))
            {
                return IndexOf(enumerable, secondValue);
            }

            if (secondValue is IEnumerable<object> enumerable2
                && !(firstValue is null)
                && IsEnumerableOfSameType(enumerable2, firstValue))
            {
                return IndexOf(enumerable2, firstValue);
            }

            return DependencyProperty.UnsetValue;
        }

        private bool IsEnumerableOfSameType(IEnumerable<object> enumerable, object value)
        {
            Type valueType = value.GetType();

            // Every element must be non-null and have exactly the item's runtime type. All is true
            // for an empty list, so an empty list gives -1, or 0 with AddOne.
            return enumerable.All(x => x != null && x.GetType() == valueType);
        }

        private int IndexOf(IEnumerable<object> enumerable, object value)
        {
            int index = enumerable.AsList().IndexOf(value);

            // Example: list ["a", "b"] with item "b" gives 1, or 2 when AddOne is set; a missing
            // item gives -1, or 0.
            if (AddOne)
            {
                return index + 1;
            }

            return index;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
