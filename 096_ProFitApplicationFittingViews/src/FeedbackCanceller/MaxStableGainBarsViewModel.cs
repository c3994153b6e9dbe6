/*
 * Holds the per-band max stable gain values of one side and turns each into the rectangle a bar
 * chart draws. MaxStableGainBar is plain data. MaxStableGainBarViewModel works out X, Y, Width and
 * Height once, in its constructor, from that data. MaxStableGainBarsViewModel holds the whole set
 * for one side and raises change notification when the set is replaced as a whole.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Plain data for one bar: Index is the slot on the x axis, Frequency is in kHz and Value is
    /// the rounded gain margin.
    /// </summary>
    public class MaxStableGainBar
    {
        public MaxStableGainBar(int index, double frequency, double value, FittingSide side)
        {
            Index = index;
            Frequency = frequency;
            Value = value;
            Side = side;
        }

        public int Index { get; set; }
        public double Frequency { get; set; }
        public double Value { get; set; }
        public FittingSide Side { get; set; }
    }

    public class MaxStableGainBarsViewModel : PropertyChangedViewModel
    {
        private IEnumerable<MaxStableGainBarViewModel> _bars;
        public MaxStableGainBarsViewModel(FittingSide side)
        {
            Side = side;
        }

        public FittingSide Side { get; }

        /// <summary>
        /// The setter notifies the view when a whole new sequence is assigned; Refresh in the graph
        /// view model builds a new list each time.
        /// </summary>
        public IEnumerable<MaxStableGainBarViewModel> Bars
        {
            get
            {
                return _bars;
            }
            set
            {
                SetProperty(ref _bars, value);
            }
        }
    }

    public class MaxStableGainBarViewModel : PropertyChangedViewModel
    {
        private double _x;
        private double _y;
        private double _width;
        private double _height;

        public MaxStableGainBarViewModel(MaxStableGainBar maxStableGainBar)
        {
            Side = maxStableGainBar.Side;
            Frequency = maxStableGainBar.Frequency;

            // Centres the bar on its integer index: with width 0.85, index 3 gives X = 3 - 0.425 =
            // 2.575, which leaves a small gap to the next bar.
            var width = 0.85;
            _x = maxStableGainBar.Index - width / 2.0;
            _width = width;

            // The bar always spans from zero to the value. For -12, Y is 0 and Height is 12; for
            // 8, Y is 8 and Height is 8.
            var value = maxStableGainBar.Value;
            if (value < 0)
            {
                _y = 0;
            }
            else
            {
                _y = value;
            }

            _height = System.Math.Abs(value);
        }

        public FittingSide Side { get; }

        public double Frequency { get; }

        public double X
        {
            get
            {
                return _x;
            }
            set
            {
                SetProperty(ref _x, value);
            }
        }
        public double Y
        {
            get
            {
                return _y;
            }
            set
            {
                SetProperty(ref _y, value);
            }
        }
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                SetProperty(ref _width, value);
            }
        }
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                SetProperty(ref _height, value);
            }
        }
    }
}
