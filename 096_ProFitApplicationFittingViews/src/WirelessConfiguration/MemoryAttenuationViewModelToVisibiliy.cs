/*
 * Multi-binding converter that picks OnTrue or OnFalse depending on whether the active adjustment
 * of one entry in an array of binaural option view models is enabled. The first bound value is the
 * array and the second is the entry's index.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    public class MemoryAttenuationViewModelToVisibiliy : IMultiValueConverter
    {
        #region Public Properties
        /// <summary>
        /// Visibility defaults to Visible, so both properties must be set for the converter to hide
        /// anything.
        /// </summary>
        public Visibility OnTrue { get; set; }
        public Visibility OnFalse { get; set; }

        #endregion // #region Public Properties

        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Count() == 2)
            {
                BinauralOptionAdjustmentCompositeViewModel[] bomvm = values[0] as BinauralOptionAdjustmentCompositeViewModel[];
                int index;

                // The index is parsed from the second value's text with the invariant culture, so
                // 2 or "2" both select bomvm[2] once the array has at least three entries.
                if ((bomvm != null) &&
                    (int.TryParse(values[1]?.ToString(), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out index)) && 
                    (bomvm.Length > index))
                {
                    if (bomvm[index]?.ActiveAdjustment?.IsEnabled == true)
                        return this.OnTrue;
                }
            }
            return this.OnFalse;
       }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion // IMultiValueConverter Members


    }
}
