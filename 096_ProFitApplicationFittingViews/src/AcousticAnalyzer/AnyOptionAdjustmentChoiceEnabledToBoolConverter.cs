using ProFit.Controls.General.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Determines if any are enabled in the the options choice provided
    /// </summary>
    public class AnyOptionAdjustmentChoiceEnabledToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Converts the IEnumerable OptionAdjustmentChoice
        /// </summary>
        /// <param name="value">IEnumerable OptionAdjustmentChoice</param>
        /// <param name="targetType">target (binding) type</param>
        /// <param name="parameter">converter parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>true (bool) false otherwise</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var optionsAll = value as IEnumerable<IOptionAdjustmentChoice>;
            // Returns false rather than throwing for null or any value that is not a sequence of
            // choices, and for an empty sequence.
            return typeof(IEnumerable<IOptionAdjustmentChoice>).IsInstanceOfType(value) && optionsAll.Any(c => c.IsEnabled);
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value">nothing</param>
        /// <param name="targetType">target (binding) type</param>
        /// <param name="parameter">converter parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>nothing</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way only; a two-way binding would throw here.
            throw new NotSupportedException();
        }
    }
}
