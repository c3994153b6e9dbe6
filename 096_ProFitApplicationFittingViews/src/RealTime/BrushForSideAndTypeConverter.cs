/*
 * Picks the brush for a real-time data type indicator, either a top or a bottom one as set by
 * IsTop, coloured by the configured Side. The indicator is yellow unless its type qualifies, and
 * any failure during conversion returns a transparent brush instead of throwing.
 */
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.RealTime
{
    public class BrushForSideAndTypeConverter : IValueConverter
    {
        public bool IsTop { get; set; }

        public FittingSide Side { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                RealTimeDataType realTimeDataType = (RealTimeDataType)value;

                var brushColor = System.Windows.Media.Colors.Yellow;
                // Top indicators take the side colour only for Normal, and bottom ones for any
                // type except None. Example: IsTop false, type Normal and Side Right give Red.
                if ((IsTop && realTimeDataType == RealTimeDataType.Normal) || (!IsTop && realTimeDataType != RealTimeDataType.None))
                {
                    brushColor = (Side == FittingSide.Left) ? System.Windows.Media.Colors.DarkBlue : System.Windows.Media.Colors.Red;
                }

                return new SolidColorBrush(brushColor);
            }
            catch
            {
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
