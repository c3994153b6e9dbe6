using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ProFit.Setup.Setup_Log_Files
{
    /// <summary>
    /// Converts a Boolean to a Visibility enum value.
    ///  
    /// A Boolean value of True is converted into a Visibility of Visible.    
    /// A Boolean value of False is converted into a Visibility of Collapsed.
    /// </summary>    
    /// <remarks>This is a more flexible version of the Microsoft's BooleanToVisibilityConverter.  The Microsoft one always toggled
    /// between the Visible and Collapsed enum values.  This one allows the user to declare which visibility option for when the collection they are databinding to contains records.  This is similar to ListToVisibilityConverter.  To declare which visibility option to use when false, just build an instance of the BooleanToVisibilityConverter and assign it the OnFalse property.</remarks>    
    public class BooleanToVisibilityConverter : IValueConverter, IMultiValueConverter
    {        
        #region Constructor

        /// <summary>
        /// The defaults make a plain instance behave as a true-to-Visible, false-to-Collapsed
        /// converter. XAML can override OnTrue and OnFalse, as the inverse resource does.
        /// </summary>
        public BooleanToVisibilityConverter()
        {
            // set defaults
            OnTrue = Visibility.Visible;
            OnFalse = Visibility.Collapsed;
            OnNull = Visibility.Collapsed;
            UseLogicalAndInMultiConverter = true;
        }

        #endregion // Constructor


        #region Type Conversion

        /// <summary>
        /// Only bool and bool? values decide the result. Any other value leaves the flag false and
        /// yields OnFalse.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool flag = false;
            if (value is bool)
            {
                bool temp_value = (bool)value;
                flag = temp_value;                
            }
            else if (value == null || value is bool?)
            {
                bool? temp_value = (bool?)value;
                if (!temp_value.HasValue)
                {
                    return OnNull;
                }
                else
                {
                    flag = temp_value.Value;
                }
            }

            return (flag) ? OnTrue : OnFalse;
        }

        /// <summary>
        /// Only a value equal to OnTrue maps back to true. OnFalse, OnNull and any non-Visibility
        /// value all give false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && ((Visibility)value) == OnTrue;
        }

        /// <summary>
        /// Combines all bool values with AND, or with OR when UseLogicalAndInMultiConverter is
        /// false. Values that are neither bool nor bool? are skipped.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The seed is the identity of the chosen operation: true for AND, false for OR. For
            // example, AND over {true, false} gives false, so the result is OnFalse.
            bool anyNull = UseLogicalAndInMultiConverter;
            int nullCount = 0;
            foreach (object value in values)
            {
                if (value is bool)
                {
                    bool temp_value = (bool)value;
                    if (UseLogicalAndInMultiConverter)
                    {
                        anyNull &= temp_value;
                    }
                    else
                    {
                        anyNull |= temp_value;
                    }                    
                }
                else if (value == null || value is bool?)
                {
                    bool? temp_value = (bool?)value;
                    if (!temp_value.HasValue)
                    {
                        nullCount++;
                    }
                    else
                    {
                        if (UseLogicalAndInMultiConverter)
                        {
                            anyNull &= temp_value.Value;  
                        }
                        else
                        {
                            anyNull |= temp_value.Value;
                        }
                    }
                }

            }

            // With an empty array both counts are zero, so an empty input also returns OnNull.
            if (nullCount == values.Length)
            {
                return OnNull;
            }

            return (anyNull) ? OnTrue : OnFalse;
        }

        /// <summary>
        /// Only one-way multi-bindings are supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion // Type Conversion


        #region Properties

        /// <summary>
        /// The visibility option the enum if the boolean is True.     
        /// </summary>
        public Visibility OnTrue { get; set; }

        /// <summary>
        /// The visibility option the enum if the boolean is False.     
        /// </summary>
        public Visibility OnFalse { get; set; }

        /// <summary>
        /// The visibility option the enum if the boolean is null.     
        /// </summary>
        public Visibility OnNull { get; set; }

        /// <summary>
        /// If on a multi-valued converter you want to logically "OR" the registered values unstead of "AND", set this property to false. 
        /// </summary>
        public bool UseLogicalAndInMultiConverter { get; set; }

        #endregion // Properties        

    }
}
