/*
 * Multi-value converter that yields an opacity for fading out a held peak of one band, working
 * alongside the fade-down converter passed to its constructor. It tracks its own peak, choosing
 * the level by capture mode in the same way as that converter. A new peak sets opacity back to 1,
 * and every call that brings no new peak lowers it by 0.025. When opacity reaches 0, both its own
 * peak and the sister converter's peak are cleared, so the next nonzero level starts a fresh peak
 * at full opacity.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using PRINOZO.Fitting.Services.RealTime;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class RealTimeDataToMaxOutputWithFadeOutOpacityConverter: IMultiValueConverter
    {
        public RealTimeDataToMaxOutputWithFadeOutOpacityConverter(RealTimeDataToMaxOutputWithFadeDownConverter sisterConverter)
        {
            _sisterConverter = sisterConverter;
        }
        private double _max = 0;
        private double _opacity = 1;
        /// <summary>
        /// The fade-down converter whose stored peak is cleared together with this one's.
        /// </summary>
        private RealTimeDataToMaxOutputWithFadeDownConverter _sisterConverter;

        #region IMultiValueConverter implementation

        public object Convert( object[] values, Type targetType, object parameter,
                               CultureInfo culture )
        {
            if (values.Length != 2)
            {
                return null;
            }

            var view = values[0] as IRealTimeDataAcousticView;
            var realTimeViewModel = values[1] as RealTimeViewModel;

            if (( view != null ) && (realTimeViewModel!= null) && ( parameter is int ))
            {
                var bandLevels = view.BandLevels.ToArray();
                var inputLevel = view.EstimatedInputLevel.ToArray();
                int index = (int)parameter;
                if (( index <= bandLevels.GetUpperBound( 0 )) &&
                    ( index <= inputLevel.GetUpperBound( 0 )))
                {
                    var realTimeProvider = realTimeViewModel.RealTimeProvider;
                    var value = Math.Max( 0d, Math.Max( inputLevel[index], bandLevels[index] ) );
                    var capMan = realTimeProvider.CaptureManager_GetCaptureManager();
                    if(capMan.DataCaptureMode == FittingLogicCore.RealTime.RealTimeDataType.Input)
                    {
                        value = Math.Max( 0d, inputLevel[index] );

                    } else if(capMan.DataCaptureMode == FittingLogicCore.RealTime.RealTimeDataType.Output)
                    {
                        value = Math.Max( 0d, bandLevels[index] );
                    }
                    if (_max < value)
                    {
                        _max = value;
                        _opacity = 1;
                    }
                    else
                    {
                        // Starting from 1, about 40 calls without a new peak bring opacity to 0;
                        // the clamp stops rounding error from leaving it below zero.
                        _opacity -= 0.025;
                        _opacity = Math.Max( 0, _opacity);
                        // While opacity stays at 0, every further call without a higher level
                        // repeats this reset.
                        if (_opacity == 0)
                        {
                            _sisterConverter.ResetMax();
                            _max = 0;
                        }
                    }
                }
            }

            return _opacity;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter,
                                     CultureInfo culture )
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
