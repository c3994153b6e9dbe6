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
                // A value matching the requested type gives false when it is either cell kind, and
                // any other matching value throws, so a match never returns true.
                if (value is SingleCellViewModel)
                {

                    result = false;
                }
                else if (value is GroupCellViewModel)
                {
                 
                    result = false;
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
