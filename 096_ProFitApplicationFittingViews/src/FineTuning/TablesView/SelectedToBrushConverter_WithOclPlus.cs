using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    // ReSharper disable once UnusedType.Global
    public class SelectedToBrushConverter_WithOclPlus : SelectedToBrushConverter
    {
        public SelectedToBrushConverter_WithOclPlus()
        {
            // Three shades of one fixed colour for plain, hover and selected cells in the range.
            _oclPlusBrush = new SolidColorBrush(Color.FromArgb(255, 255, 170, 102));
            _oclPlusBrushHover = new SolidColorBrush(Color.FromArgb(255, 238, 153, 85));
            _oclPlusBrushSelected = new SolidColorBrush(Color.FromArgb(255, 221, 136, 68));
        }

        #region IValueConverter Members

        private Brush _oclPlusBrush;
        private Brush _oclPlusBrushHover;
        private Brush _oclPlusBrushSelected;

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // If there aren't at least 4 parameters, the OCL+ cut-ins don't apply
                if (values.GetLength(0) >= 4 && !(bool)values[3])
                {
                    return base.Convert(values, targetType, parameter, culture);
                }

                // If any of the first two parameters (IsSelected and IsHardSelected) aren't booleans,
                // return a transparent brush
                if (!(values[0] is bool) || !(values[1] is bool))
                    return new SolidColorBrush(Colors.Transparent);

                bool isSelected = (bool)values[0];
                bool isHardSelected = (bool)values[1];

                // Same for IsHardSelected, if it's present
                bool? isHardSelectedOnly = null;
                if (values.GetLength(0) >= 3)
                {
                    if (!(values[2] is bool))
                        return new SolidColorBrush(Colors.Transparent);
                    else
                        isHardSelectedOnly = (bool)values[2];
                }

                // If the 4 parameters define a non-OCL+ cell, revert back to the standard functionality
                if (!isHardSelected)
                {
                    return base.Convert(values, targetType, parameter, culture);
                }

                // Return a domain-specific highlighted color
                if (isHardSelectedOnly.HasValue && isHardSelectedOnly.Value)
                {
                    return _oclPlusBrushHover;
                }
                else if (isSelected == true)
                {
                    return _oclPlusBrushSelected;
                }
                else
                {
                    return _oclPlusBrush;
                }
            }
            catch
            {
                return new SolidColorBrush(Colors.Transparent);
            }
        }
        #endregion
    }
}
