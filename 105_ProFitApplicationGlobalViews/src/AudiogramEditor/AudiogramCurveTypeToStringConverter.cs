/*
 * Converts a PureToneAudiogramType into display text for WPF bindings. Air conduction, bone
 * conduction and UCL are translated through UITranslator, and any other type is shown by its enum
 * name.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.AudiogramModule.Data;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public class AudiogramCurveTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast directly, so it must be a boxed PureToneAudiogramType; null or any
            // other type makes the cast throw.
            var curveType = (Zenrovio.AudiogramModule.Data.PureToneAudiogramType)value;
            // The enum name is the fallback, used as is for MCL and for any type not listed in the
            // switch.
            var resultStr = curveType.ToString();
            switch (curveType)
            {
                case Zenrovio.AudiogramModule.Data.PureToneAudiogramType.AirConduction:
                    resultStr = UITranslator.GetString(ProFitStringKeys.ENGLISH_DISPLAY_STYLE_NAME_AIR);
                    break;
                case Zenrovio.AudiogramModule.Data.PureToneAudiogramType.BoneConduction:
                    resultStr = UITranslator.GetString(ProFitStringKeys.ENGLISH_DISPLAY_BONEGROUND);
                    break;
                case Zenrovio.AudiogramModule.Data.PureToneAudiogramType.UCL:
                    resultStr = UITranslator.GetString(ProFitStringKeys.ENGLISH_DISPLAY_UNCOMFORTABLE_LOUDNESS_LEVEL_UCL);
                    break;
            }
            return resultStr;
        }

        /// <summary>
        /// Always throws, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
