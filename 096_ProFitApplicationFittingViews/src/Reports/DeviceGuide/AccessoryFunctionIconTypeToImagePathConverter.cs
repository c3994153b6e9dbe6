/*
 * Turns an AccessoryFunctionIconType value into a pack URI string for a WPF binding. It appends a
 * file name from GetFileNameFromImageType to a fixed image folder inside the application assembly,
 * and the conversion only goes one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public class AccessoryFunctionIconTypeToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not the enum, null included, yields null rather than a path
            // string.
            if (value is not AccessoryFunctionIconType) return null;

            string filePath = string.Empty;

            try
            {
                var fileName = GetFileNameFromImageType((AccessoryFunctionIconType)value);
                // For example, Loop gives the folder path followed by "Loop.png", while an
                // unmapped value gives an empty file name, so the result is just the folder path.
                filePath = "pack://application:,,,/ProFit.App;component/Reports/DeviceGuide/Images/MFA Icons/" + fileName;
            }
            catch (Exception)
            { }

            // If anything in the try block throws, the empty string set above is what comes back.
            return filePath;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings that use this converter must stay one-way, since writing a value back
            // throws.
            throw new NotSupportedException();
        }

        private static string GetFileNameFromImageType(AccessoryFunctionIconType type)
        {
            switch (type)
            {
                case AccessoryFunctionIconType.Bluetooth:
                    return "Bluetooth.png";
                case AccessoryFunctionIconType.DirectAudioInput: 
                    return "DAI.png";
                case AccessoryFunctionIconType.Loop:
                    return "Loop.png";
                case AccessoryFunctionIconType.LineIn:
                    return "Line-In.png";
                case AccessoryFunctionIconType.Microphone: 
                    return "Microphone.png";
                // Enum members without a case of their own land here.
                default:
                    return string.Empty;
            }
        }
    }
}
