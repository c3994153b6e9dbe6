/*
 * Maps positive axis values onto pixel offsets by their base-10 logarithm, so each decade gets
 * equal pixels; CalcRatios caches the log bounds, scale and sorted range, and ToPix and FromPix
 * clamp anything outside them to the axis ends.
 */
using System;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// Specialized axis displaying values as exponents.
    /// </summary>
    public class LogarithmicAxis : AxisBase
    {
        private double _logMin;
        private double _logMax;
        private double _pix2graphRatio;
        private double _graph2pixRatio;
        private double _rangeLow;
        private double _rangeHigh;

        /// <inheritdoc />
        protected override void CalcRatios()
        {
            // On a zero length, a zero bound or an empty range, this returns early and keeps the
            // previously cached values.
            if ((_lengthInPix == 0) || (_min == 0) || (_max == 0) || (_max == _min))
            {
                return;
            }

            _logMin = Math.Log10(_min);
            _logMax = Math.Log10(_max);

            // For example, min 1, max 1000 and length 300 give 100 pixels per decade, so
            // ToPix(100) is 200.
            _pix2graphRatio = _lengthInPix / (_logMax - _logMin);
            _graph2pixRatio = 1 / _pix2graphRatio;

            _rangeLow = Math.Min(_min, _max);
            _rangeHigh = Math.Max(_min, _max);

            // Negative bounds have no real logarithm, so they are rejected here.
            if (_rangeLow <= 0)
            {
                throw new InvalidOperationException();
            }
        }

        /// <inheritdoc />
        public override double ToPix(double position)
        {
            if ((position >= _rangeLow) && (position <= _rangeHigh))
            {
                return _pix2graphRatio * (Math.Log10(position) - _logMin);
            }

            if (position < _rangeLow)
            {
                // Below the range, a value clamps to the end that holds the smaller bound, which
                // is pixel 0 unless the axis runs from high to low.
                return (_min < _max) ? 0 : _lengthInPix;
            }

            return (_min < _max) ? _lengthInPix : 0;
        }

        /// <inheritdoc />
        public override double FromPix(double positionInPix)
        {
            if (positionInPix < 0)
            {
                // Pixels before the start or past the end clamp to _min and _max.
                return _min;
            }

            if (positionInPix > _lengthInPix)
            {
                return _max;
            }

            return Math.Pow(10, positionInPix * _graph2pixRatio + _logMin);
        }
    }
}
