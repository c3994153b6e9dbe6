/*
 * Multi-value converter that keeps a running peak level for one band, fed by an acoustic view and
 * a real-time view model. Each call picks a level according to the capture manager's mode. It
 * raises the stored peak when that level exceeds it and otherwise holds the peak. The peak lives
 * in the instance and is cleared only through ResetMax, which the fade-out opacity converter calls
 * once its opacity reaches zero.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using PRINOZO.Fitting.Services.RealTime;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class RealTimeDataToMaxOutputWithFadeDownConverter : IMultiValueConverter
    {
        /// <summary>
        /// Persists between calls and is returned even when the inputs are unusable, so the last
        /// peak stays visible.
        /// </summary>
        private double _max = 0;
        private double step = 0;
        const double acceleration = 0d;
        internal void ResetMax()
        {
            _max = 0;
        }

        #region IMultiValueConverter implementation

        public object Convert( object[] values, Type targetType, object parameter,
                               CultureInfo culture )
        {
            if(values.Length != 2)
            {
                return null;
            }

            var view = values[0] as IRealTimeDataAcousticView;
            var realTimeViewModel = values[1] as RealTimeViewModel;

            if (( view != null ) && ( realTimeViewModel != null ) && ( parameter is int ))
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
                    // Input mode uses the input level and Output mode the band level; any other
                    // mode keeps the larger of the two.
                    if (capMan.DataCaptureMode == FittingLogicCore.RealTime.RealTimeDataType.Input)
                    {
                        value = Math.Max( 0d, inputLevel[index] );

                    }
                    else if (capMan.DataCaptureMode == FittingLogicCore.RealTime.RealTimeDataType.Output)
                    {
                        value = Math.Max( 0d, bandLevels[index] );
                    }

                    if (_max < value)
                    {
                        _max = value;
                        step = 0d;
                    }
                    else
                    {
                        // With acceleration at 0, step stays 0 and _max + step equals _max, so a
                        // lower value leaves the peak unchanged: a peak of 70 followed by a value
                        // of 60 still returns 70.
                        step += acceleration;
                        _max = Math.Max( value, _max + step);
                    }
                }
            }

            return _max;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter,
                                     CultureInfo culture )
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
