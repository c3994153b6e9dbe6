/*
 * Final measurement results for both ears: target, LTASS and 30th and 99th percentile curves, plus
 * aided and unaided SII values. Like MeasurementProgress it cannot change once the internal
 * constructor has run. Each ear's block mirrors the other field for field.
 */
using Gallavia.Audiometry;

namespace Gallavia.Speechmap
{
    class MeasurementResults : IMeasurementResults
    {
        ICurve _left_targets;
        ICurve _left_ltass;
        ICurve _left_percentile30;
        ICurve _left_percentile99;
        /// <summary>
        /// Nullable, so either SII score can be absent; callers must check HasValue before using
        /// it.
        /// </summary>
        double? _left_aidedsii;
        double? _left_unaidedsii;


        ICurve _right_targets;
        ICurve _right_ltass;
        ICurve _right_percentile30;
        ICurve _right_percentile99;
        double? _right_aidedsii;
        double? _right_unaidedsii;


        public ICurve left_targets { get { return _left_targets; } }
        public ICurve left_ltass { get { return _left_ltass; } }
        public ICurve left_percentile30 { get { return _left_percentile30; } }
        public ICurve left_percentile99 { get { return _left_percentile99; } }

        public double? left_aidedsii { get { return _left_aidedsii; } }
        public double? left_unaidedsii { get { return _left_unaidedsii; } }


        public ICurve right_targets { get { return _right_targets; } }
        public ICurve right_ltass { get { return _right_ltass; } }
        public ICurve right_percentile30 { get { return _right_percentile30; } }
        public ICurve right_percentile99 { get { return _right_percentile99; } }

        public double? right_aidedsii { get { return _right_aidedsii; } }
        public double? right_unaidedsii { get { return _right_unaidedsii; } }


        /// <summary>
        /// Takes twelve positional arguments, six per ear in the same order (targets, ltass,
        /// percentile30, percentile99, aided SII, unaided SII), left block first. An argument
        /// placed in the wrong slot is stored under the wrong name with no check.
        /// </summary>
        internal MeasurementResults(ICurve left_targets, ICurve left_ltass, ICurve left_percentile30, ICurve left_percentile99,
            double? left_aidedsii, double? left_unaidedsii,
            ICurve right_targets, ICurve right_ltass, ICurve right_percentile30, ICurve right_percentile99,
            double? right_aidedsii, double? right_unaidedsii)
        {

            _left_targets = left_targets;
            _left_ltass = left_ltass;
            _left_percentile30 = left_percentile30;
            _left_percentile99 = left_percentile99;
            _left_aidedsii = left_aidedsii;
            _left_unaidedsii = left_unaidedsii;


            _right_targets = right_targets;
            _right_ltass = right_ltass;
            _right_percentile30 = right_percentile30;
            _right_percentile99 = right_percentile99;
            _right_aidedsii = right_aidedsii;
            _right_unaidedsii = right_unaidedsii;
        }
    }
}
