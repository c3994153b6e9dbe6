/*
 * View model for one piece of a curve's line. It holds the points, the dash pattern and a
 * highlighted flag, and derives the stroke thickness, brush and drop-shadow visibility from that
 * flag and the parent curve's settings. The derived values raise nothing when the curve changes;
 * FirePropertyChanged_AppearanceProperties re-raises all of them so that bindings read them again.
 */
using System.Windows;
using System.Windows.Media;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Graphing
{
    public class HighlightSegmentData : PropertyChangedViewModel
    {
        private GraphCurveControl _parentCurve;
        private PointCollection _points;
        private DoubleCollection _strokeDashArray;
        private bool _isHighlighted;

        public HighlightSegmentData(GraphCurveControl parentCurve)
        {
            _parentCurve = parentCurve;
        }
        public PointCollection Points
        {
            get { return _points; }
            set { SetProperty(ref _points, value, "Points"); }
        }
        public double StrokeThickness
        {
            get
            {
                // The highlighted thickness applies only when the curve is enabled, the thickness
                // is positive and this piece is highlighted. With a highlighted thickness of 3, a
                // normal thickness of 1 and a disabled curve, the result is 1.
                if ((_parentCurve.IsEnabled) && (_parentCurve.HighlightedStrokeThickness > 0) && (IsHighlighted))
                {
                    return _parentCurve.HighlightedStrokeThickness;
                }
                else
                {
                    return _parentCurve.StrokeThickness;
                }
            }
        }
        public Visibility DropShadowVisibility
        {
            get
            {
                // The shadow shows only if the curve enables shadows, is enabled, and either this
                // piece or the whole curve is highlighted.
                Visibility visibility = Visibility.Hidden;
                if (_parentCurve.ShowDropShadow)
                {
                    if ((_parentCurve.IsEnabled) && (IsHighlighted || _parentCurve.IsWholeCurveHighlighted))
                    {
                        visibility = Visibility.Visible;
                    }
                }
                return visibility;
            }
        }
        public DoubleCollection StrokeDashArray
        {
            get { return _strokeDashArray; }
            set { SetProperty(ref _strokeDashArray, value, "StrokeDashArray"); }
        }
        public Brush Brush
        {
            get
            {
                Brush brush;
                // A disabled curve uses the shared DisabledBrush whatever its highlight state.
                // When enabled, a highlighted piece or curve gets the highlight colour, or the
                // base colour when the highlight is Transparent; otherwise it gets the faded
                // brush.
                if (_parentCurve.IsEnabled)
                {
                    if (IsHighlighted || _parentCurve.IsWholeCurveHighlighted ||
                        _parentCurve.IsWholeCurveHighlightedTemp)
                    {
                        if (_parentCurve.HighlightColor == Colors.Transparent)
                        {
                            brush = _parentCurve.GetBaseColorBrush();
                        }
                        else
                        {
                            brush = _parentCurve.GetHighlightColorBrush();
                        }
                    }
                    else
                    {
                        brush = _parentCurve.GetFadedBrush();
                    }
                }
                else
                {
                    brush = GraphCurveControl.DisabledBrush;
                }

                return brush;
            }
        }
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            // This raises only IsHighlighted. Brush, StrokeThickness and DropShadowVisibility also
            // depend on it, so callers refresh them through
            // FirePropertyChanged_AppearanceProperties.
            set { SetProperty(ref _isHighlighted, value, "IsHighlighted"); }
        }
        public void FirePropertyChanged_AppearanceProperties()
        {
            OnPropertyChanged("Brush");
            OnPropertyChanged("IsHighlighted");
            OnPropertyChanged("DropShadowVisibility");
            OnPropertyChanged("StrokeDashArray");
            OnPropertyChanged("StrokeThickness");
        }
    }
}
