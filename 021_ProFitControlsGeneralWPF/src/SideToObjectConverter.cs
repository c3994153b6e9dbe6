/*
 * Returns the object set for a side and coerces it to the binding target type when the type does
 * not already fit. A TypeConverter is tried first, then Convert.ChangeType.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    [ValueConversion(typeof(FittingSide), typeof(object))]
    [ValueConversion(typeof(Side), typeof(object))]
    public class SideToObjectConverter : SideToObjectConverterBase<object>
    {
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (TrySelectObjectToConvert(value, out var value1))
            {
                // Coercion runs only for a non-null value that is not already assignable to the
                // target type.
                if (value1 != null && targetType != null
                    && !targetType.IsAssignableFrom(value1.GetType()))
                {
                    var typeDescriptor = TypeDescriptor.GetConverter(targetType);

                    // For example, a string set in markup can become the target type through that
                    // type's TypeConverter.
                    if (typeDescriptor.CanConvertFrom(value1.GetType()))
                        return typeDescriptor.ConvertFrom(null, culture, value1);

                    try
                    {
                        // Fallback for IConvertible values. Any failure is rethrown as
                        // InvalidCastException naming both types.
                        return System.Convert.ChangeType(value1, targetType, culture);
                    }
                    catch
                    {
                        throw new InvalidCastException($"Cannot convert {value1.GetType()} to {targetType}.");
                    }
                }
                else return value1 ?? DependencyProperty.UnsetValue;
            }
            // Input that is not a side, or a null selection, gives UnsetValue, so the binding uses
            // its fallback.
            return DependencyProperty.UnsetValue;
        }
    }
}
