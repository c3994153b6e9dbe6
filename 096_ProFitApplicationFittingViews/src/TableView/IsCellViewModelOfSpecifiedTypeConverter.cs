using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ProFit.Application.FittingViews.TableView
{
    public class IsCellViewModelOfSpecifiedTypeConverter : IValueConverter
    {
        public bool IsMaxOutputCell { get; set; }


        public IsCellViewModelOfSpecifiedTypeConverter()
        {
            this.IsMaxOutputCell = false;
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-Type parameter yields false rather than an exception.
            if (!(parameter is Type))
            {
                return false;
            }

            // A null value is never an instance, so it also yields false.
            bool result = ((Type)parameter).IsInstanceOfType(value);
            if (result)
            {
                // A cell of either kind carries no input level here, so it is never a max-output
                // cell: it matches unless max-output cells are asked for. Any other matching value
                // throws.
                if (value is SingleCellViewModel)
                {

                    result = !this.IsMaxOutputCell;
                }
                else if (value is GroupCellViewModel)
                {
                 
                    result = !this.IsMaxOutputCell;
                }

                else
                {
                    throw new InvalidOperationException();
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
