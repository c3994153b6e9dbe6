/*
 * Maps axis values linearly onto pixel offsets: CalcRatios derives a pixels-per-unit scale from
 * the inherited length and range, and ToPix and FromPix apply it in opposite directions.
 */
namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// Specialized axis containing points mapped equally across the graph.
    /// </summary>
    public class LinearAxis : AxisBase
    {
        private double _pix2graphRatio;
        private double _graph2pixRatio;

        /// <inheritdoc />
        protected override void CalcRatios()
        {
            // A zero length or equal min and max sets both ratios to zero, which avoids division
            // by zero; ToPix then returns 0 and FromPix returns _min.
            if ((_lengthInPix == 0) || (_max == _min))
            {
                _pix2graphRatio = _graph2pixRatio = 0;
            }
            else
            {
                // For example, a length of 200 with min 0 and max 50 gives 4 pixels per unit, so
                // ToPix(10) is 40.
                _pix2graphRatio = _lengthInPix / (_max - _min);
                _graph2pixRatio = 1 / _pix2graphRatio;
            }
        }

        /// <inheritdoc/>
        public override double ToPix(double position)
        {
            return _pix2graphRatio * (position - _min);
        }

        /// <inheritdoc />
        public override double FromPix(double positionInPix)
        {
            return positionInPix * _graph2pixRatio + _min;
        }
    }
}
