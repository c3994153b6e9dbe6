/*
 * Snapshot of a measurement in progress: for each ear an LTASS curve plus 30th and 99th percentile
 * curves, and an optional completion percentage. The internal constructor sets every value once,
 * and each is exposed read-only.
 */
using Gallavia.Audiometry;

namespace Gallavia.Speechmap
{
    class MeasurementProgress : IMeasurementProgress
    {
        ICurve _left_ltass;
        ICurve _left_percentile30;
        ICurve _left_percentile99;
        ICurve _right_ltass;
        ICurve _right_percentile30;
        ICurve _right_percentile99;
        /// <summary>
        /// Nullable, so a snapshot may carry no percentage; readers must check HasValue before
        /// using it.
        /// </summary>
        int? _percentage;

        public ICurve left_ltass { get { return _left_ltass; } }
        public ICurve left_percentile30 { get { return _left_percentile30; } }
        
        public ICurve left_percentile99 { get { return _left_percentile99; } }
        public ICurve right_ltass { get { return _right_ltass; } }
        public ICurve right_percentile30 { get { return _right_percentile30; } }
        public ICurve right_percentile99 { get { return _right_percentile99; } }

        public int? percentage { get { return _percentage; } }

        /// <summary>
        /// Parameters are positional with the left ear first; swapping ears here swaps them for
        /// every reader.
        /// </summary>
        internal MeasurementProgress(ICurve left_ltass, ICurve left_percentile30, ICurve left_percentile99,
            ICurve right_ltass, ICurve right_percentile30, ICurve right_percentile99, int? percentage)
        {
            _left_ltass = left_ltass;
            _left_percentile30 = left_percentile30;
            _left_percentile99 = left_percentile99;
            _right_ltass = right_ltass;
            _right_percentile30 = right_percentile30;
            _right_percentile99 = right_percentile99;
            _percentage = percentage;
        }
    }
}
