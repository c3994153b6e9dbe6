/*
 * A microphone calibration whose value is always 0: the setter discards what it is given,
 * CacheResult starts true, and this class never raises ModelChanged.
 */
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
    public class ZeroMicrophoneCalibrationAdjustment : IMicrophoneCalibration, IModelChangeNotifier
    {
        public double Value
        {
            get { return 0; }
            set { }
        }
        public bool CacheResult { get; set; }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public ZeroMicrophoneCalibrationAdjustment()
        {
            CacheResult = true;
        }
    }
}
