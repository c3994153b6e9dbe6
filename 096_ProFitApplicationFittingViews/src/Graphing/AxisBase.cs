using System;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Controls;
using System.Windows;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// Base for value-to-pixel axes; subclasses must override ToPix and FromPix, which otherwise
    /// throw.
    /// </summary>
    public abstract class AxisBase : IAxis
    {
        protected double _min;
        protected double _max;
        protected double _lengthInPix;
        
        /// <summary>
        /// Called by SetAxisData after axis data is written.
        /// </summary>
        protected abstract void CalcRatios();
        
        /// <summary>
        /// Called by the GraphControl when the graph control is being initialized and by the LayoutUpdated to push new settings to the axis.
        /// </summary>
        public void SetAxisData(double min, double max, double lengthInPix)
        {
            // Nothing is checked here; equal min and max or a zero length goes straight to
            // CalcRatios.
            _min = min;
            _max = max;
            _lengthInPix = lengthInPix;

            CalcRatios();
        }

        /// <summary>
        /// convert from graph position to pixel.
        /// </summary>
        public virtual double ToPix(double position)
        {
            throw new System.NotImplementedException();
        }
        
        /// <summary>
        /// convert from pixel to graph position.
        /// </summary>
        public virtual double FromPix(double positionInPix)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Provides access to the axis minimum value.
        /// </summary>
        public virtual double Min
        {
            get { return _min; }
        }
        
        /// <summary>
        /// Provides access to the axis maximum value.
        /// </summary>
        public virtual double Max
        {
            get { return _max; }
        }
    }
}
