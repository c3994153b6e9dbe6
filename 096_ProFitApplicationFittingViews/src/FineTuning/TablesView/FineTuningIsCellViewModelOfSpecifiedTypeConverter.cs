/*
 * A WPF value converter that answers whether a bound cell view model is of the Type given as the
 * converter parameter and, for Fine Tuning cells, whether its MaxOutput status matches
 * IsMaxOutputCell. This lets one template treat single cells apart from group cells, and MaxOutput
 * rows apart from the other rows.
 */
using System;
using System.Globalization;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    /// <summary>
    ///     Determines if a cell is a certain type.
    /// </summary>
    public class FineTuningIsCellViewModelOfSpecifiedTypeConverter : System.Windows.Data.IValueConverter
    {
        #region Constructors

        public FineTuningIsCellViewModelOfSpecifiedTypeConverter()
        {
            IsMaxOutputCell = false;
        }

        #endregion

        /// <summary>
        /// False by default; set it to true so that only MaxOutput cells match.
        /// </summary>
        public bool IsMaxOutputCell { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is Type)
            {
                bool isInstance = ((Type)parameter).IsInstanceOfType(value);
                // An instance of the parameter type that is neither Fine Tuning view model throws
                // InvalidOperationException.
                if (isInstance)
                {
                    // Take the type into account, such that single cells and group cells are distinguished.
                    // This is important for collapsing sub-cells vs whole group cells.
                    if (value is FineTuningSingleCellViewModel)
                    {
                        // Reads as (level == MaxOutput) == IsMaxOutputCell: a Soft cell with
                        // IsMaxOutputCell false gives false == false, which is true.
                        isInstance = ((FineTuningSingleCellViewModel)value).CurveInputLevel == CurveInputLevel.MaxOutput == IsMaxOutputCell;
                    }
                    else if (value is FineTuningGroupCellViewModel)
                    {
                        isInstance = ((FineTuningGroupCellViewModel)value).CurveInputLevel == CurveInputLevel.MaxOutput == IsMaxOutputCell;
                    }
                    else { throw new System.InvalidOperationException(); }
                }

                return isInstance;
            }

            // A parameter that is not a Type, including null, yields false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
