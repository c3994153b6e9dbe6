using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

using ProFit.Application.FittingLogicCore;
using Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// Contains the curve, handles, and highlighted frequency segments.
    /// </summary>
    public partial class GraphCurveControl : UserControl, INotifyPropertyChanged
    {
        private GraphControl _graphControl;
        internal GraphControl GraphControl { get { return _graphControl; } }

        private SolidColorBrush _baseColorBrush;
        private SolidColorBrush _highlightColorBrush;
        private SolidColorBrush _fadedBrush;
        private double _fadedBrushOpacity = 1;

        private bool JustLoaded = true;  // gets set to true after every Loaded event.

        private bool _showDropShadow = false;

        private PathGeometry _regionPathGeometry;
        private SortedList<int, Point> _allPointsDictionary = new SortedList<int, Point>();
        private int _freqMin, _freqMax;

        private SortedList<int, Point> _hiddenPointsDictionary = new SortedList<int, Point>();
        private const int _freqStep = 25;

        private List<AdjustableSegmentData> _adjustableSegments;

        // Private variables for mouse dragging shenanigans.
        private bool _isDraggingHandle = false;
        private bool _isDraggingCurve = false;
        private bool _isInAdjustmentSequence = false;
        private FrameworkElement _clickedChildElement = null;
        private AdjustableSegmentData _draggedSegment = null;
        private double _upwardBaseY = double.NaN;
        private double _upwardPixPerPos = double.NaN;
        private double _downwardBaseY = double.NaN;
        private double _downwardPixPerPos = double.NaN;
        private int _baseAdjustmentPosition = -1;
        private int _minPos = -1;
        private int _maxPos = -1;
        private double _prevMouseY = double.NaN;
        private const double MinPixPerPos = 2;

        // Dotted pattern used for the end of the curve (see DotsShouldShowAtEndOfCurve).
        private readonly DoubleCollection _StrokeDashArray = new DoubleCollection() { 1, 1 };

        //***** HELPER FIELD: the code for this control is highly split up, and there needs to be a way to detect if the curve gains focus. **** //
        // Set to true around the Focus() calls made by this control, so that the LostFocus handler can tell the callback that the focus moved to a curve.
        private static bool _curveAttemptedToGainFocus = false;

        //***** HELPER FIELD: Brushes you can use for appearance customization. **** //
        internal static readonly SolidColorBrush DisabledBrush = new SolidColorBrush(Color.FromArgb(255, 119, 119, 119));
        public static readonly DependencyProperty HoverCursorProperty = DependencyProperty.Register("HoverCursor", typeof(Cursor), typeof(GraphCurveControl), new FrameworkPropertyMetadata(Cursors.Arrow));

        public GraphCurveControl()
        {
            IsHitTestVisible = true;
            InitializeComponent();
            IsEnabledChanged += GraphCurveControl_IsEnabledChanged;
            Loaded += GraphCurveControl_Loaded;
            LayoutUpdated += GraphCurveControl_LayoutUpdated;
            Focusable = true;
            LostFocus += GraphCurveControl_LostFocus;
            KeyDown += GraphCurveControl_KeyDown;
        }

        // Keyboard: up/down (and page up/down) adjust, left/right and tab select the next adjustment.
        internal void GraphCurveControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (CurveAdjustmentCallback == null)
            {
                return;
            }

            if (SuppressMouseAdjustment)
            {
                return;
            }

            // Once the callback is present and adjusting is not suppressed, every key is marked
            // handled, including ones that then do nothing, so Tab does not leave the curve.
            e.Handled = true;
            if (_isDraggingHandle || _isDraggingCurve)
            {
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                return;
            }

            bool modShift = false;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                modShift = true;
                // Shift with any key other than Tab is ignored.
                if (e.Key != Key.Tab)
                {
                    return;
                }
            }

            int positionDelta = 0;
            if (e.Key == Key.Up || e.Key == Key.PageUp)
            {
                // Up is -1, meaning a lower position index. Page keys do the same single step.
                positionDelta = -1;
            }
            else if (e.Key == Key.Down || e.Key == Key.PageDown)
            {
                positionDelta = 1;
            }

            if (positionDelta != 0 && CurveAdjustmentCallback != null)
            {
                // Each key press is its own one-step sequence.
                CurveAdjustmentCallback.OnAdjustmentSequenceBegin();
                CurveAdjustmentCallback.OnAdjustmentChange_Keypress(positionDelta);
                CurveAdjustmentCallback.OnAdjustmentSequenceEnd();
                return;
            }

            if (e.Key == Key.Right || (e.Key == Key.Tab && !modShift))
            {
                CurveAdjustmentCallback.OnKeyboardSelectNextAdjustment(true);
                return;
            }

            if (e.Key == Key.Left || (e.Key == Key.Tab && modShift))
            {
                CurveAdjustmentCallback.OnKeyboardSelectNextAdjustment(false);
            }
        }

        // After a Loaded event, the first layout pass finds the outer graph control and binds PerformLayout to it.
        private void GraphCurveControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (JustLoaded)
            {
                JustLoaded = false;
                // This runs once per Loaded, on the first layout pass after it, once the parent
                // graph can be found in the tree. Binding to ArrangeCompletedBindingObject
                // rebuilds the points after each graph arrange.
                _graphControl = GraphControl.FindOuterGraphControl(this);
                Binding arrangeBinding = new Binding("ArrangeCompletedBindingObject") { Source = _graphControl };
                SetBinding(PerformLayoutProperty, arrangeBinding);
                UpdateAllPointsDictionary();
                UpdateHiddenPointsDictionary();
            }
        }

        public Cursor HoverCursor
        {
            get { return (Cursor)GetValue(HoverCursorProperty); }
            set { SetValue(HoverCursorProperty, value); }
        }

        private void GraphCurveControl_Loaded(object sender, RoutedEventArgs e)
        {
            JustLoaded = true;
        }

        private void GraphCurveControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAdjustableSegmentVisibility();
            UpdateHighlightSegmentsAppearance();
            OnPropertyChanged("RegionPathVisibility");
        }

        //***** HELPER PROPERTY: Bound to the outer graph control's ArrangeCompletedBindingObject. **** //
        // Whenever it changes, UpdateAllPointsDictionary is called here.
        private static readonly DependencyProperty PerformLayoutProperty = DependencyProperty.Register(
            "PerformLayout", typeof(int), typeof(GraphCurveControl), new FrameworkPropertyMetadata((o, e) => {
                GraphCurveControl unmanagedCurve = (GraphCurveControl)o;

                unmanagedCurve.UpdateAllPointsDictionary();
            }));
        private int PerformLayout
        {
            get { return (int)GetValue(PerformLayoutProperty); }
            set { SetValue(PerformLayoutProperty, value); }
        }


        //***** DEPENDENCY PROPERTY: Non-highlighted curve thickness - for styling **** //
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(GraphCurveControl), new FrameworkPropertyMetadata(1.0, (o, e) => {
                GraphCurveControl curve = (GraphCurveControl)o;
                curve.UpdateHighlightSegmentsAppearance();
            }));
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }


        //***** DEPENDENCY PROPERTY: Highlighted curve thickness - for styling **** //
        public static readonly DependencyProperty HighlightedStrokeThicknessProperty = DependencyProperty.Register(
            "HighlightedStrokeThickness", typeof(double), typeof(GraphCurveControl), new FrameworkPropertyMetadata(default(double), (o, e) => {
                GraphCurveControl curve = (GraphCurveControl)o;
                curve.UpdateHighlightSegmentsAppearance();
            }));
        public double HighlightedStrokeThickness
        {
            get { return (double)GetValue(HighlightedStrokeThicknessProperty); }
            set { SetValue(HighlightedStrokeThicknessProperty, value); }
        }


        //***** DEPENDENCY PROPERTY: Dash pattern - for styling **** //
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register(
            "StrokeDashArray", typeof(DoubleCollection), typeof(GraphCurveControl));
        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }


        //***** DEPENDENCY PROPERTY: When True, visible region geometry is created, but is not displayed. **** // 
        public static readonly DependencyProperty HideAdjustableRegionProperty = DependencyProperty.Register(
            "HideAdjustableRegion", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (DependencyObject o, DependencyPropertyChangedEventArgs args) => {
                ((GraphCurveControl)o).OnPropertyChanged("RegionPathVisibility");
            }));
        public bool HideAdjustableRegion
        {
            get { return (bool)GetValue(HideAdjustableRegionProperty); }
            set { SetValue(HideAdjustableRegionProperty, value); }
        }


        //***** DEPENDENCY PROPERTY: Color of the curve. Currently uses a brush behind the scenes. **** //
        public static readonly DependencyProperty BaseColorProperty = DependencyProperty.Register(
            "BaseColor", typeof(Color), typeof(GraphCurveControl), new FrameworkPropertyMetadata((o, e) => {
                var curve = ((GraphCurveControl)o);
                curve.ResetBaseColorBrushes();
                curve.UpdateHighlightSegmentsAppearance();
                curve.OnPropertyChanged("ActualMainCurveStroke");
            }));
        public Color BaseColor
        {
            get { return (Color)GetValue(BaseColorProperty); }
            set { SetValue(BaseColorProperty, value); }
        }

        public static readonly DependencyProperty HighlightColorProperty = DependencyProperty.Register(
            "HighlightColor", typeof(Color), typeof(GraphCurveControl), new FrameworkPropertyMetadata(Colors.Transparent, (o, e) => {
                var curve = ((GraphCurveControl)o);
                curve.ResetHighlightColorBrush();
                curve.UpdateHighlightSegmentsAppearance();
            }));
        public Color HighlightColor
        {
            get { return (Color)GetValue(HighlightColorProperty); }
            set { SetValue(HighlightColorProperty, value); }
        }

        // Accounts for disabled state too.
        public Brush ActualMainCurveStroke
        {
            get { return IsEnabled ? GetBaseColorBrush() : DisabledBrush; }
        }

        private void ResetBaseColorBrushes()
        {
            _baseColorBrush = null;
            _fadedBrush = null;
            _fadedBrushOpacity = 1;
        }

        internal Brush GetBaseColorBrush()
        {
            if (_baseColorBrush == null)
            {
                _baseColorBrush = new SolidColorBrush(BaseColor);
            }
            return (Brush)_baseColorBrush;
        }

        internal Brush GetFadedBrush()
        {
            double fadeTo = 1;
            if (GraphControl != null)
            {
                fadeTo = GraphControl.NonHighlightedCurveSegmentOpacity;
            }

            if (_fadedBrush == null || fadeTo != _fadedBrushOpacity)
            {
                _fadedBrushOpacity = fadeTo;

                // Alpha is scaled, not set. Example: A 200 and opacity 0.5 gives 100. The cached
                // brush is rebuilt when the opacity changes.
                byte newAlpha = (byte)((double)BaseColor.A * fadeTo);
                _fadedBrush = new SolidColorBrush(Color.FromArgb(newAlpha, BaseColor.R, BaseColor.G, BaseColor.B));
            }
            return (Brush)_fadedBrush;
        }

        private void ResetHighlightColorBrush()
        {
            _highlightColorBrush = null;
        }

        internal Brush GetHighlightColorBrush()
        {
            if (_highlightColorBrush == null)
            {
                _highlightColorBrush = new SolidColorBrush(HighlightColor);
            }
            return (Brush)_highlightColorBrush;
        }

        // **** DEPENDENCY PROPERTY: Controls whether the entire curve (incl. SRL, handles - basically everything) is displayed. **** // 
        public static readonly DependencyProperty DefaultVisibilityProperty = DependencyProperty.Register(
            "DefaultVisibility", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(true, (o, e) => {
                ((GraphCurveControl)o).OnPropertyChanged("ActualCurveVisibility");
            }));
        public bool DefaultVisibility
        {
            get { return (bool)GetValue(DefaultVisibilityProperty); }
            set { SetValue(DefaultVisibilityProperty, value); }
        }

        // **** DEPENDENCY PROPERTY: Allows programmatic override of the DefaultVisibilityProperty, turning the curve on and off for other reasons - e.g. to show a 'hover stage indicator'. **** // 
        public static readonly DependencyProperty VisibilityOverrideProperty = DependencyProperty.Register(
            "VisibilityOverride", typeof(bool?), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (o, e) => {
                var graph = ((GraphCurveControl)o);
                graph.OnPropertyChanged("ActualCurveVisibility");
            }));
        public bool? VisibilityOverride
        {
            get { return (bool?)GetValue(VisibilityOverrideProperty); }
            set { SetValue(VisibilityOverrideProperty, value); }
        }

        // Property: Controls appearance of highlighted segments
        public static readonly DependencyProperty DotsShouldShowAtEndOfCurveProperty = DependencyProperty.Register(
            "DotsShouldShowAtEndOfCurve", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (o, e) => {
                ((GraphCurveControl)o).CreateHighlightSegments();
            }));
        public bool DotsShouldShowAtEndOfCurve
        {
            get { return (bool)GetValue(DotsShouldShowAtEndOfCurveProperty); }
            set { SetValue(DotsShouldShowAtEndOfCurveProperty, value); }
        }

        // Property: Frequency at which DotsShouldShowAtEndOfCurve switches.
        public static readonly DependencyProperty DotsStartFrequencyProperty = DependencyProperty.Register(
            "DotsStartFrequency", typeof(int), typeof(GraphCurveControl), new FrameworkPropertyMetadata(100000, (o, e) => {
                ((GraphCurveControl)o).CreateHighlightSegments();
            }));
        public int DotsStartFrequency
        {
            get { return (int)GetValue(DotsStartFrequencyProperty); }
            set { SetValue(DotsStartFrequencyProperty, value); }
        }

        // Property: flips showing drop shadow for highlighted curve segments, which allows you to obscure the curve occasionally.
        public bool ShowDropShadow
        {
            get { return _showDropShadow; }
            set
            {
                _showDropShadow = value;
                UpdateHighlightSegmentsAppearance();
            }
        }

        // The following properties control interpolation of curve points so the curve appears smooth.

        // Property: Degree of smoothness
        public static readonly DependencyProperty TensionProperty = DependencyProperty.Register(
            "Tension", typeof(double), typeof(GraphCurveControl), new FrameworkPropertyMetadata(0d, (o, e) => {
                ((GraphCurveControl)o).UpdateAllPointsDictionary();
            }));
        public double Tension
        {
            get
            {
                return (double)GetValue(TensionProperty);
            }
            set
            {
                SetValue(TensionProperty, value);
                OnPropertyChanged("Tension");
            }
        }

        // Property: Artificially add start and end points for smoothing purposes.
        public static readonly DependencyProperty ExtendCurveToBoundsProperty = DependencyProperty.Register(
            "ExtendCurveToBounds", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (o, e) => {
                ((GraphCurveControl)o).UpdateAllPointsDictionary();
            }));
        public bool ExtendCurveToBounds
        {
            get
            {
                return (bool)GetValue(ExtendCurveToBoundsProperty);
            }
            set
            {
                SetValue(ExtendCurveToBoundsProperty, value);
                OnPropertyChanged("ExtendCurveToBounds");
            }
        }

        // Property: Radius of the circles cut out of the opacity mask around each curve point.
        public static readonly DependencyProperty OpacityMaskRadiusProperty = DependencyProperty.Register(
            "OpacityMaskRadius", typeof(int), typeof(GraphCurveControl), new FrameworkPropertyMetadata(0));
        public int OpacityMaskRadius
        {
            get
            {
                return (int)GetValue(OpacityMaskRadiusProperty);
            }
            set
            {
                SetValue(OpacityMaskRadiusProperty, value);
                OnPropertyChanged("OpacityMaskBrush");
            }
        }
        public DrawingBrush OpacityMaskBrush
        {
            get
            {
                if (_graphControl == null)
                {
                    return null;
                }
                int radiusInt = OpacityMaskRadius;
                if (radiusInt <= 0)
                {
                    return null;
                }
                double radius = (double)radiusInt;

                //...process...
                int actualFreqEnd;
                PointCollection pointsInConcern = GetPointCollectionForSection(_freqMin, _freqMax, false, out actualFreqEnd);
                if (pointsInConcern.Count <= 0)
                {
                    return null;
                }

                //...create... the pen's thickness is kept at 1.
                var pen = new Pen(Brushes.Yellow, 1);
                double wholeGraphWidth = _graphControl.GraphWidthPix;
                double wholeGraphHeight = _graphControl.GraphHeightPix;
                GeometryDrawing fillDrawing = new GeometryDrawing(Brushes.LightSalmon, pen, new RectangleGeometry(new Rect(0, 0, wholeGraphWidth, wholeGraphHeight)));
                Geometry collectiveGeo = fillDrawing.Geometry;

                for (int i = 0; i < pointsInConcern.Count; i++)
                {
                    // The artificial bound points added by ExtendCurveToBounds get no mask hole.
                    if (ExtendCurveToBounds && (i == 0 || i == pointsInConcern.Count - 1))
                    {
                        continue; // !!! SKIP !!! //
                    }

                    var subtractGeo = new EllipseGeometry(pointsInConcern[i], radius, radius);
                    collectiveGeo = Geometry.Combine(collectiveGeo, subtractGeo, GeometryCombineMode.Exclude, null);
                }

                // Each hidden frequency also removes the strip between its neighbouring curve
                // points. This happens only when both neighbours lie strictly inside the graph
                // width.
                if (HiddenPoints != null && HiddenPoints.Count > 0)
                {
                    foreach (var hiddenPoint in _hiddenPointsDictionary)
                    {
                        double leftX = 0;
                        double rightX = wholeGraphWidth;

                        var hiddenPix = hiddenPoint.Value;
                        foreach (var pixPoint in pointsInConcern)
                        {
                            if (pixPoint.X < hiddenPix.X)
                            {
                                leftX = pixPoint.X;
                            }
                            else if (pixPoint.X > hiddenPix.X)
                            {
                                rightX = pixPoint.X;
                                break;
                            }
                        }

                        if (leftX > 0 && rightX < wholeGraphWidth)
                        {
                            var subtractGeo = new RectangleGeometry(new Rect(leftX, 0, rightX - leftX, wholeGraphHeight));
                            collectiveGeo = Geometry.Combine(collectiveGeo, subtractGeo, GeometryCombineMode.Exclude, null);
                        }
                    }
                }

                fillDrawing.Geometry = collectiveGeo;
                DrawingBrush brush = new DrawingBrush(fillDrawing);
                brush.ViewportUnits = BrushMappingMode.Absolute;
                brush.Viewport = new Rect(0, 0, wholeGraphWidth, wholeGraphHeight);
                brush.Stretch = Stretch.None;
                brush.AlignmentX = AlignmentX.Center;
                brush.AlignmentY = AlignmentY.Center;
                return brush;
            }
        }

        // Used to set visibility of the entire curve. Combined with AdjustableSegments, this lets you build a 'hover stage indicator.'
        public System.Windows.Visibility ActualCurveVisibility
        {
            get
            {
                return (VisibilityOverride == true) || (VisibilityOverride == null && DefaultVisibility == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        // Property: All y-values for each frequency that this curve displays. Required.
        public static readonly DependencyProperty AllPointsProperty = DependencyProperty.Register(
            "AllPoints", typeof(SortedList<int, double>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (o, e) => {
                ((GraphCurveControl)o).UpdateAllPointsDictionary();
            }));
        public SortedList<int, double> AllPoints
        {
            get { return (SortedList<int, double>)GetValue(AllPointsProperty); }
            set { SetValue(AllPointsProperty, value); }
        }

        // Property: Frequencies for which we should NOT display a curve - e.g. CR.
        public static readonly DependencyProperty HiddenPointsProperty = DependencyProperty.Register(
            "HiddenPoints", typeof(SortedList<int, double>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (o, e) => {
                ((GraphCurveControl)o).UpdateHiddenPointsDictionary();
            }));
        public SortedList<int, double> HiddenPoints
        {
            get { return (SortedList<int, double>)GetValue(HiddenPointsProperty); }
            set { SetValue(HiddenPointsProperty, value); }
        }

        // Segdiv visible region - upper bound
        public static readonly DependencyProperty RegionUpperProperty = DependencyProperty.Register(
            "RegionUpper", typeof(SortedList<int, double>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (o, e) => {
                ((GraphCurveControl)o).UpdateRegionGeometry();
            }));
        public SortedList<int, double> RegionUpper
        {
            get { return (SortedList<int, double>)GetValue(RegionUpperProperty); }
            set { SetValue(RegionUpperProperty, value); }
        }

        // Segdiv visible region - lower bound
        public static readonly DependencyProperty RegionLowerProperty = DependencyProperty.Register(
            "RegionLower", typeof(SortedList<int, double>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (o, e) => {
                ((GraphCurveControl)o).UpdateRegionGeometry();
            }));
        public SortedList<int, double> RegionLower
        {
            get { return (SortedList<int, double>)GetValue(RegionLowerProperty); }
            set { SetValue(RegionLowerProperty, value); }
        }

        // Segdiv visible region - WPF geometry
        public PathGeometry RegionPathGeometry
        {
            get { return _regionPathGeometry; }
            private set
            {
                _regionPathGeometry = value;

                OnPropertyChanged("RegionPathGeometry");
                OnPropertyChanged("RegionPathVisibility");
            }
        }
        public System.Windows.Visibility RegionPathVisibility
        {
            get { return IsEnabled && RegionPathGeometry != null && !HideAdjustableRegion && MinMaxElementVisibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }

        // Method: Called when either Upper/Lower visible region changes.
        private void UpdateRegionGeometry()
        {
            if (_graphControl == null || RegionUpper == null || RegionLower == null)
            {
                RegionPathGeometry = null;
                return;
            }

            //...create...
            PathSegmentCollection allSegments = new PathSegmentCollection();
            PathFigure figure = new PathFigure() { Segments = allSegments };
            PathGeometry collectiveGeo = new PathGeometry() { Figures = new PathFigureCollection() { figure } };
            var xAxis = _graphControl.XAxis;
            var yAxis = _graphControl.YAxis;

            bool first = true;
            foreach (var item in RegionUpper)
            {
                Point pt = new Point(xAxis.ToPix(item.Key), yAxis.ToPix(item.Value));
                if (first)
                {
                    first = false;
                    figure.StartPoint = pt;
                    figure.IsClosed = true;
                }
                else
                {
                    allSegments.Add(new LineSegment(pt, true));
                }
            }

            // Lower points are all inserted at the same index, so they end up in reverse order and
            // the closed outline goes back right to left.
            int lowerInsertPoint = allSegments.Count;
            foreach (var item in RegionLower)
            {
                Point pt = new Point(xAxis.ToPix(item.Key), yAxis.ToPix(item.Value));
                allSegments.Insert(lowerInsertPoint, new LineSegment(pt, true));
            }
            RegionPathGeometry = collectiveGeo;
        }


        // Gets dictionary of values (frequency, pixel point) from which the WPF geometry that draws the curve is built.
        internal SortedList<int, Point> AllPointsDictionary { get { return _allPointsDictionary; } }

        // Updates WPF geometry which draws the curve.
        private void UpdateAllPointsDictionary()
        {
            // A new dictionary replaces the old one instead of being cleared, so readers that
            // still hold the old one are not changed under them.
            _allPointsDictionary = new SortedList<int, Point>();
            if (AllPoints == null || AllPoints.Count == 0 || _graphControl == null)
            {
                _freqMin = _freqMax = 0;
                CreateHighlightSegments();
                UpdateAdjustableSegmentPositions();
                return;
            }

            var xAxis = _graphControl.XAxis;
            var yAxis = _graphControl.YAxis;

            var pts = new SortedList<int, double>();
            if (ExtendCurveToBounds)
            {
                // The added points at 100 and 10000 repeat the first and last values, giving flat
                // ends. Where AllPoints already has 100 or 10000, its own value is kept.
                pts.Add(100, AllPoints.First().Value);
            }
            foreach (var item in AllPoints)
            {
                pts[item.Key] = item.Value;
            }
            if (ExtendCurveToBounds && !pts.ContainsKey(10000))
            {
                pts.Add(10000, AllPoints.Last().Value);
            }
            // With Tension 0 the points are used as they are.
            pts = CreateSpline(pts, Tension, _freqStep);

            foreach (var item in pts)
            {
                _allPointsDictionary.Add(item.Key, new Point(xAxis.ToPix(item.Key), yAxis.ToPix(item.Value)));
            }

            // pts is never empty here: Tension 0 returns the same list, and otherwise at least the
            // first point is kept.
            _freqMin = pts.First().Key;
            _freqMax = pts.Last().Key;

            //* calls each time the curve is created, but that might happen often *//
            CreateHighlightSegments();
            UpdateAdjustableSegmentPositions();
            UpdateRegionGeometry();
            OnPropertyChanged("OpacityMaskBrush");
        }

        public static SortedList<int, double> CreateSpline(SortedList<int, double> pts, double tension, double tolerance)
        {
            // Zero tension returns the input itself, not a copy.
            if (tension == 0)
                return pts;

            if (pts == null || pts.Count < 1)
                return null;

            SortedList<int, double> points = new SortedList<int, double>();
            points.Add(pts.ElementAt(0).Key, pts.ElementAt(0).Value);

            if (pts.Count < 2)
            {
                return points;
            }

            // if there are only two points, just return a line with points at the end.
            if (pts.Count == 2)
            {
                // return the line between the points
                Segment(points, pts.ElementAt(0), pts.ElementAt(0), pts.ElementAt(1), pts.ElementAt(1), tension, tolerance);
            }
            else
            {
                // one segment between each pair of neighbouring points; the first and last segments repeat their end point.
                for (int i = 0; i < pts.Count; i++)
                {
                    if (i == 0)
                    {
                        // For the first segment, the first point stands in as its own previous
                        // neighbour, which gives a one-sided tangent.
                        Segment(points, pts.ElementAt(0), pts.ElementAt(0), pts.ElementAt(1), pts.ElementAt(2), tension, tolerance);
                    }
                    else if (i == pts.Count - 2)
                    {
                        Segment(points, pts.ElementAt(i - 1), pts.ElementAt(i), pts.ElementAt(i + 1), pts.ElementAt(i + 1), tension, tolerance);
                    }
                    else if (i != pts.Count - 1)
                    {
                        Segment(points, pts.ElementAt(i - 1), pts.ElementAt(i), pts.ElementAt(i + 1), pts.ElementAt(i + 2), tension, tolerance);
                    }
                }
            }
            return points;
        }

        private static void Segment(SortedList<int, double> points, KeyValuePair<int, double> pt0, KeyValuePair<int, double> pt1, KeyValuePair<int, double> pt2, KeyValuePair<int, double> pt3, double tension, double tolerance)
        {
            // Cardinal spline tangents: tension times the distance between the neighbours of each
            // end.
            double t1x = tension * (pt2.Key - pt0.Key);
            double t1y = tension * (pt2.Value - pt0.Value);
            double t2x = tension * (pt3.Key - pt1.Key);
            double t2y = tension * (pt3.Value - pt1.Value);

            double ax = t1x + t2x + 2 * (pt1.Key) - 2 * (pt2.Key);
            double ay = t1y + t2y + 2 * (pt1.Value) - 2 * (pt2.Value);
            double bx = -2 * t1x - t2x - 3 * (pt1.Key) + 3 * (pt2.Key);
            double by = -2 * t1y - t2y - 3 * (pt1.Value) + 3 * (pt2.Value);
            double cx = t1x;
            double cy = t1y;
            double dx = (pt1.Key);
            double dy = (pt1.Value);

            // The number of samples is about the X+Y distance divided by tolerance. Example: 1000
            // to 2000 Hz with values 10 to 20 and tolerance 25 gives (1000 + 10) / 25 = 40, so t
            // steps by 1/39. If l is 1 or less, no points are added between the two, and the end
            // point comes from the next segment.
            int l = (int)((Math.Abs(pt1.Key - pt2.Key) + Math.Abs(pt1.Value - pt2.Value)) / tolerance);

            for (int i = 1; i < l; i++)
            {
                double t = (double)i / (l - 1);
                // X is cut to an int, and the first value at a key wins. Points whose ends do not
                // fall into a later segment at t = 1 are added as well.
                int x = (int)(ax * t * t * t + bx * t * t + cx * t + dx);
                double y = ay * t * t * t + by * t * t + cy * t + dy;
                if (!points.ContainsKey(x))
                    points.Add(x, y);
            }

        }


        // Gets hidden points dictionary
        internal SortedList<int, Point> HiddenPointsDictionary { get { return _hiddenPointsDictionary; } }

        // Updates hidden points dictionary
        private void UpdateHiddenPointsDictionary()
        {
            _hiddenPointsDictionary = new SortedList<int, Point>();
            if (HiddenPoints == null || HiddenPoints.Count == 0 || _graphControl == null)
            {
                OnPropertyChanged("OpacityMaskBrush");
                return;
            }

            var xAxis = _graphControl.XAxis;
            var yAxis = _graphControl.YAxis;
            foreach (var item in HiddenPoints)
            {
                _hiddenPointsDictionary.Add(item.Key, new Point(xAxis.ToPix(item.Key), yAxis.ToPix(item.Value)));
            }

            OnPropertyChanged("OpacityMaskBrush");
        }


        // Helper method that takes raw WPF points - e.g. for a highlighted region.
        private PointCollection GetPointCollectionForSection(int freqStart, int freqEnd, bool roundToNextPoint, out int actualFreqEnd)
        {
            actualFreqEnd = 0;

            var pointCollection = new PointCollection();
            // Both ends are clamped into [_freqMin, _freqMax]. With an empty dictionary both are 0
            // and the result is empty.
            freqStart = Math.Min(Math.Max(freqStart, _freqMin), _freqMax);
            freqEnd = Math.Max(Math.Min(freqEnd, _freqMax), _freqMin);
            foreach (var pixPair in _allPointsDictionary)
            {
                if (pixPair.Key >= freqStart)
                {
                    if (pixPair.Key < freqEnd)
                    {
                        pointCollection.Add(pixPair.Value);
                        // actualFreqEnd is the last key added, and 0 if nothing was added. Callers
                        // continue from it.
                        actualFreqEnd = pixPair.Key;
                        continue;
                    }
                    else if (pixPair.Key == freqEnd)
                    {
                        pointCollection.Add(pixPair.Value);
                        actualFreqEnd = pixPair.Key;
                        break;
                    }
                    else if (pixPair.Key > freqEnd)
                    {
                        // With roundToNextPoint the first point past freqEnd is included, so
                        // neighbouring segments share a point and leave no gap.
                        if (roundToNextPoint)
                        {
                            pointCollection.Add(pixPair.Value);
                            actualFreqEnd = pixPair.Key;
                        }
                        break;
                    }
                }
            }
            return pointCollection;
        }

        // Property: When updated, this rebuilds AdjustableSegments (below).
        public static readonly DependencyProperty AdjustableFrequenciesProperty = DependencyProperty.Register(
            "AdjustableFrequencies", typeof(List<int>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (o, e) => {
                ((GraphCurveControl)o).CreateAdjustableSegmentList();
            }));
        public List<int> AdjustableFrequencies
        {
            get { return (List<int>)GetValue(AdjustableFrequenciesProperty); }
            set { SetValue(AdjustableFrequenciesProperty, value); }
        }

        // Private method: Creates one AdjustableSegmentData per adjustable frequency.
        private void CreateAdjustableSegmentList()
        {
            List<AdjustableSegmentData> newAdjustableSegments = new List<AdjustableSegmentData>();
            if (AdjustableFrequencies != null)
            {
                int index = 0;
                foreach (var frequency in AdjustableFrequencies)
                {
                    AdjustableSegmentData newSegment = new AdjustableSegmentData(this, frequency, index);
                    newAdjustableSegments.Add(newSegment);
                    index++;
                }
            }
            AdjustableSegments = newAdjustableSegments;
        }

        // Property: The internal list of AdjustableSegmentData's, which is used for mouse dragging the curve.
        public List<AdjustableSegmentData> AdjustableSegments
        {
            get { return _adjustableSegments; }
            set
            {
                _adjustableSegments = value;
                UpdateAdjustableSegmentPositions();
                OnPropertyChanged("AdjustableSegments");
            }
        }

        // Property: Used in many many ways, determines when handles are shown.
        public static readonly DependencyProperty AlwaysShowHandlesProperty = DependencyProperty.Register(
            "AlwaysShowHandles", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (o, e) => {
                ((GraphCurveControl)o).UpdateAdjustableSegmentVisibility();
            }));
        public bool AlwaysShowHandles
        {
            get { return (bool)GetValue(AlwaysShowHandlesProperty); }
            set { SetValue(AlwaysShowHandlesProperty, value); }
        }

        // Property: Used in certain situations as an alternative to doing the mouse hover shenanigans of AlwaysShowHandles. Exists as a way to leave some thumbs on and some off, if necessary
        public static readonly DependencyProperty ShowHandlesProperty = DependencyProperty.Register(
            "ShowHandles", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (o, e) => {
                ((GraphCurveControl)o).UpdateAdjustableSegmentVisibility();
            }));
        public bool ShowHandles
        {
            get { return (bool)GetValue(ShowHandlesProperty); }
            set { SetValue(ShowHandlesProperty, value); }
        }

        // Property: Shows handles of selected segments.
        public static readonly DependencyProperty ShowHandlesIfSelectedProperty = DependencyProperty.Register(
            "ShowHandlesIfSelected", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (o, e) => {
                ((GraphCurveControl)o).UpdateAdjustableSegmentVisibility();
            }));
        public bool ShowHandlesIfSelected
        {
            get { return (bool)GetValue(ShowHandlesIfSelectedProperty); }
            set { SetValue(ShowHandlesIfSelectedProperty, value); }
        }

        // Property: Indices (not frequencies) of AdjustableSegments which are supposed to be highlighted on this curve. A highlighted handle is opaque.
        public static readonly DependencyProperty SelectedIndicesProperty = DependencyProperty.Register(
            "SelectedIndices", typeof(List<int>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (d, e) => {
                var curve = (GraphCurveControl)d;
                curve.UpdateAdjustableSegmentSelection();
                curve.UpdateAdjustableSegmentVisibility(); // yes, UpdateAdjustableSegmentVisibility, since it can be affected by selection
            }));
        public List<int> SelectedIndices
        {
            get { return (List<int>)GetValue(SelectedIndicesProperty); }
            set { SetValue(SelectedIndicesProperty, value); }
        }

        // Property: In every way possible, this behaves the same as SelectedIndices - it exists for external controls to do mouse override things to the curve without being reset by anything else.
        public static readonly DependencyProperty HoveredIndicesProperty = DependencyProperty.Register(
            "HoveredIndices", typeof(List<int>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (d, e) => {
                var curve = (GraphCurveControl)d;
                curve.UpdateAdjustableSegmentSelection();
                curve.UpdateAdjustableSegmentVisibility(); // yes, UpdateAdjustableSegmentVisibility, since it can be affected by selection
            }));
        public List<int> HoveredIndices
        {
            get { return (List<int>)GetValue(HoveredIndicesProperty); }
            set { SetValue(HoveredIndicesProperty, value); }
        }

        // Property: Indices (not frequencies) of AdjustableSegments which are supposed to be highlighted ON TOP OF one another on this curve. A highlighted handle is opaque.
        public static readonly DependencyProperty WeakSelectedIndicesProperty = DependencyProperty.Register(
            "WeakSelectedIndices", typeof(List<int>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(null, (d, e) => {
                var curve = (GraphCurveControl)d;
                curve.UpdateAdjustableSegmentSelection();
                curve.UpdateAdjustableSegmentVisibility(); // yes, UpdateAdjustableSegmentVisibility, since it can be affected by selection
            }));
        public List<int> WeakSelectedIndices
        {
            get { return (List<int>)GetValue(WeakSelectedIndicesProperty); }
            set { SetValue(WeakSelectedIndicesProperty, value); }
        }

        // Method: When any selection/hover/weak indices change, this gets called.
        private void UpdateAdjustableSegmentSelection()
        {
            if (AdjustableSegments != null)
            {
                foreach (var item in AdjustableSegments)
                {
                    item.Selected = SelectedIndices != null && SelectedIndices.Contains(item.Index);
                    item.Highlighted = HoveredIndices != null && HoveredIndices.Contains(item.Index);
                    item.WeakSelected = WeakSelectedIndices != null && WeakSelectedIndices.Contains(item.Index);
                }
            }
        }

        // Method: When any external properties change, so does this.
        private void UpdateAdjustableSegmentVisibility()
        {
            if (AdjustableSegments != null)
            {
                foreach (var item in AdjustableSegments)
                {
                    item.FirePropertyChanged_Visibility();
                }
            }
        }

        // Private method: Sets positions of the Adjustable Segment ellipses - used when the curve's points are rebuilt or the segment list changes.
        private void UpdateAdjustableSegmentPositions()
        {
            if (AdjustableSegments == null || _allPointsDictionary == null || _allPointsDictionary.Count == 0)
            {
                return;
            }

            // Example: CurveStrokeThickness 2 gives an 8 pixel ellipse, a 12 pixel placement width
            // and a 56 pixel tall hover area.
            double diameter = _graphControl.CurveStrokeThickness * 4; // you can change the 4
            double opacityDiameter = diameter * 1.5;
            // X is offset by this radius and the ellipse by deltaOffset, so the ellipse centre
            // lands on the curve point. Both come from the same 1.5 factor.
            double radius = opacityDiameter / 2; // not allowed to change this one

            double hoverDiameter = diameter * 7; // you can change the 7
            double hoverRadius = hoverDiameter / 2;
            double deltaOffset = (opacityDiameter - diameter) / 2;
            double hoverDeltaOffset = (hoverDiameter - diameter) / 2;

            foreach (var item in AdjustableSegments)
            {
                item.Diameter = diameter;
                item.StrokeThickness = _graphControl.CurveStrokeThickness / 2;

                int freq = item.GraphX;
                // Each GraphX must be a key of _allPointsDictionary, so adjustable frequencies
                // must survive the spline step (25 Hz), otherwise the indexer throws.
                // _graphControl is also assumed set here, because a non-empty dictionary is only
                // built once it is.
                item.X = _allPointsDictionary[freq].X - radius;
                // The hover area is centred vertically on the point, and the ellipse sits
                // hoverDeltaOffset below its top.
                item.Y = _allPointsDictionary[freq].Y - hoverRadius;
                item.EllipseOffsetX = deltaOffset;
                item.EllipseOffsetY = hoverDeltaOffset;
            }
        }

        // Builds a closed path geometry from the given points, scaled by dimensionMultiplier.
        public PathGeometry CreatePathGeoFromPoints(Point[] thePoints, double dimensionMultiplier)
        {
            PathSegmentCollection allSegments = new PathSegmentCollection();
            PathFigure figure = new PathFigure() { Segments = allSegments };
            PathGeometry collectiveGeo = new PathGeometry() { Figures = new PathFigureCollection() { figure } };

            bool first = true;
            foreach (var point in thePoints)
            {
                Point pt = new Point(point.X * dimensionMultiplier, point.Y * dimensionMultiplier);
                if (first)
                {
                    first = false;
                    figure.StartPoint = pt;
                    figure.IsClosed = true;
                }
                else
                {
                    allSegments.Add(new LineSegment(pt, true));
                }
            }
            return collectiveGeo;
        }

        //***** DEPENDENCY PROPERTY: Receives the adjustments made with the mouse and keyboard on this curve. **** //
        public static readonly DependencyProperty CurveAdjustmentCallbackProperty = DependencyProperty.Register(
            "CurveAdjustmentCallback", typeof(ICurveAdjustmentCallback), typeof(GraphCurveControl));
        public ICurveAdjustmentCallback CurveAdjustmentCallback
        {
            get { return (ICurveAdjustmentCallback)GetValue(CurveAdjustmentCallbackProperty); }
            set { SetValue(CurveAdjustmentCallbackProperty, value); }
        }

        // AutomatedTest: Private method for hooking to keyboard shortcut. **** //
        internal void AutomatedTestFunc_SelectLeftmostHandle()
        {
            int curPos;
            int maxPos;
            int minPos;
            bool clicked = CurveAdjustmentCallback.OnMouseDownOverHandle(0, false, false, out curPos, out maxPos, out minPos);

            // We lost focus at that point; fix it.
            _curveAttemptedToGainFocus = true;
            Focus();
            _curveAttemptedToGainFocus = false;
        }

        // Event handler for mouse enter/leave/down/move/up FrameworkElements in ControlTemplate for Canvas (in GraphCurveControl.xaml). Each circular hit target looks for mouse input events and fires attendant mouse event handler below
        private void OnMouseEnter_AdjustmentHandle(object sender, MouseEventArgs e)
        {
            FrameworkElement clickedElement = sender as FrameworkElement;
            AdjustableSegmentData segment = (AdjustableSegmentData)clickedElement.DataContext;

            // Walk up to the element that sits directly on the handles canvas.
            while (VisualTreeHelper.GetParent(clickedElement) != null && VisualTreeHelper.GetParent(clickedElement).GetType() != typeof(Canvas))
            {
                clickedElement = (FrameworkElement)VisualTreeHelper.GetParent(clickedElement);
            }
            if (VisualTreeHelper.GetParent(clickedElement) == null)
            {
                return;
            }

            // Sets z-index of item to 1, which brings it to the top
            // SegmentHandlesCanvas always has z-index 0
            Panel.SetZIndex(clickedElement, 1);
            segment.IsMouseOver = true;
        }

        private void OnMouseLeave_AdjustmentHandle(object sender, MouseEventArgs e)
        {
            FrameworkElement clickedElement = sender as FrameworkElement;
            AdjustableSegmentData segment = (AdjustableSegmentData)clickedElement.DataContext;

            // Walk up to the element that sits directly on the handles canvas.
            while (VisualTreeHelper.GetParent(clickedElement) != null && VisualTreeHelper.GetParent(clickedElement).GetType() != typeof(Canvas))
            {
                clickedElement = (FrameworkElement)VisualTreeHelper.GetParent(clickedElement);
            }
            if (VisualTreeHelper.GetParent(clickedElement) == null)
            {
                return;
            }

            // Sets z-index of item back to 0
            Panel.SetZIndex(clickedElement, 0);
            segment.IsMouseOver = false;
        }

        //**** FRAME CONSTRUCT: mouse x y point → next freq → all adjustable segment → _graphControl.CurveAdjustmentCallback(index) ****//
        private void OnMouseDown_AdjustmentHandle(object sender, MouseButtonEventArgs e)
        {
            if (SuppressMouseAdjustment)
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            FrameworkElement clickedElement = sender as FrameworkElement;
            AdjustableSegmentData segment = (AdjustableSegmentData)clickedElement.DataContext;

            if (CurveAdjustmentCallback != null)
            {
                bool modShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                bool modCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

                int curPos;
                int maxPos;
                int minPos;
                if (CurveAdjustmentCallback.OnMouseDownOverHandle(segment.Index, modShift, modCtrl, out curPos, out maxPos, out minPos))
                {
                    double clickedY = e.GetPosition(this).Y;
                    BeginDragOnAdjustment(clickedElement, clickedY, segment, curPos, maxPos, minPos);

                    // We just gained focus at that point; fix it.
                    _curveAttemptedToGainFocus = true;
                    Focus();
                    _curveAttemptedToGainFocus = false;
                }
            }

            e.Handled = true; // prevent further fussing by parent FrameworkElements
        }

        //**** FRAME CONSTRUCT: mouse x y point → next freq → all adjustable segment → _graphControl.CurveAdjustmentCallback(index) ****//
        private void OnMouseUp_AdjustmentHandle(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // prevent further fussing by parent FrameworkElements
            if (_isDraggingHandle)
            {
                // Releasing capture triggers OnLostMouseCapture, which ends the sequence and
                // resets the drag state.
                _clickedChildElement.ReleaseMouseCapture();
            }
        }

        //**** FRAME CONSTRUCT: mouse x y point → next freq → all adjustable segment → _graphControl.CurveAdjustmentCallback(index) ****//
        private void OnMouseDoubleClick_AdjustmentHandle(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement clickedElement = sender as FrameworkElement;
            AdjustableSegmentData segment = (AdjustableSegmentData)clickedElement.DataContext;

            if (CurveAdjustmentCallback != null)
            {
                CurveAdjustmentCallback.OnMouseDoubleClickOverHandle(segment.Index);
            }
        }

        //***** DEPENDENCY PROPERTY: External property lets the handle be shown during a playback on individual segments. **** //
        public static readonly DependencyProperty IsPlayingIndexProperty = DependencyProperty.Register(
            "IsPlayingIndex", typeof(int), typeof(GraphCurveControl), new FrameworkPropertyMetadata(-1, (o, e) => {
                if (((int)e.OldValue) != ((int)e.NewValue))
                {
                    ((GraphCurveControl)o).UpdateIsPlayingSegments();
                }
            }));
        public int IsPlayingIndex
        {
            get { return (int)GetValue(IsPlayingIndexProperty); }
            set { SetValue(IsPlayingIndexProperty, value); }
        }


        //***** DEPENDENCY PROPERTY: External property lets the instrument - e.g. a storyboard - turn off mouse interaction on the curve. **** //
        public static readonly DependencyProperty SuppressMouseAdjustmentProperty = DependencyProperty.Register(
            "SuppressMouseAdjustment", typeof(bool), typeof(GraphCurveControl));
        public bool SuppressMouseAdjustment
        {
            get { return (bool)GetValue(SuppressMouseAdjustmentProperty); }
            set { SetValue(SuppressMouseAdjustmentProperty, value); }
        }

        // Helper method: Updates the visual.
        private void UpdateIsPlayingSegments()
        {
            if (AdjustableSegments == null)
            {
                return;
            }

            foreach (var item in AdjustableSegments)
            {
                int index = item.Index;
                bool state = IsPlayingIndex == index;
                item.IsPlayingVerifyComfort = state;
            }
        }
        
        // Private mouse method: Starts a drag on an adjustment handle.
        private void BeginDragOnAdjustment(FrameworkElement clickedElement, double beginPixelY, AdjustableSegmentData segment, int curPos, int maxPos, int minPos)
        {
            // A second mouse down while a handle drag is active throws. The flag is cleared only
            // through OnLostMouseCapture.
            if (_isDraggingHandle)
            {
                throw new InvalidOperationException("Error: Mouse drag already in process.");
            }

            var yAxis = _graphControl.YAxis;

            // F is the adjustable frequency. The region lists in CalcPixPerPos are indexed by it.
            int F = segment.GraphX;

            // The drag state is only set up if the mouse could be captured.
            if (Mouse.Capture(clickedElement))
            {
                _isDraggingHandle = true;
                _isDraggingCurve = false;
                _isInAdjustmentSequence = false;
                _clickedChildElement = clickedElement;
                _draggedSegment = segment;
                _upwardBaseY = beginPixelY;
                _upwardPixPerPos = CalcPixPerPos(true, F, curPos, minPos, _upwardBaseY);
                _downwardBaseY = beginPixelY;
                _downwardPixPerPos = CalcPixPerPos(false, F, curPos, maxPos, _downwardBaseY);
                _baseAdjustmentPosition = curPos;
                _minPos = minPos;
                _maxPos = maxPos;
                _prevMouseY = beginPixelY;
            }
        }

        // Private mouse method - analog for Curves.
        private void BeginDragOnCurve(FrameworkElement clickedElement, double beginPixelY)
        {
            if (_isDraggingCurve)
            {
                throw new InvalidOperationException("Error: Mouse drag already in process.");
            }

            var yAxis = _graphControl.YAxis;
            // For the curve drag, one step is the pixel height of 2 Y-axis units, measured at a
            // fixed point (50 to 52). This assumes a linear Y axis.
            double pixelsPerPos = Math.Abs(yAxis.ToPix(50) - yAxis.ToPix(52));

            // The drag state is only set up if the mouse could be captured.
            if (Mouse.Capture(clickedElement))
            {
                _isDraggingHandle = false;
                _isDraggingCurve = true;
                _isInAdjustmentSequence = false;
                _clickedChildElement = clickedElement;
                _draggedSegment = null;
                _upwardBaseY = beginPixelY;
                _upwardPixPerPos = pixelsPerPos;
                _downwardBaseY = beginPixelY;
                _downwardPixPerPos = pixelsPerPos;
                _baseAdjustmentPosition = -1;
                _minPos = -1;
                _maxPos = -1;
                _prevMouseY = beginPixelY;
            }
        }

        // Helper method: Calculates pixels per increment of the adjustment control. Discovered that physical max multiplier range can have an enormous difference (e.g. 4x) between Moderate and HiPower.
        private double CalcPixPerPos(bool upward, int graphX, int curPos, int minOrMaxPos, double baseY)
        {
            // Scale comes only from the shaded region when there is room to move that way. The Y
            // distance from the base row to the region bound at this frequency is spread over the
            // remaining steps. Example: bound 60 pixels above, curPos 10, minPos 0 gives 6 pixels
            // per step.
            if (((upward && curPos > minOrMaxPos && RegionUpper != null)) ||
               (!upward && curPos < minOrMaxPos && RegionLower != null))
            {
                var regionBounds = upward ? RegionUpper : RegionLower;

                // regionBounds must contain graphX, otherwise the indexer throws. The result is
                // never below MinPixPerPos, which keeps a divide by zero out of the mouse move
                // handlers.
                double basePixelsPerPos = Math.Abs((_graphControl.YAxis.ToPix(regionBounds[graphX]) - baseY) / (minOrMaxPos - curPos));
                return Math.Max(MinPixPerPos, basePixelsPerPos);
            }
            else
            {
                // When the limit is reached or there is no region, the fixed minimum is used, so
                // each MinPixPerPos pixels of movement is one step.
                return MinPixPerPos;
            }
        }

        // Helper method: Called when drag event is finished, etc.
        private void ResetMouseDragStatus()
        {
            _isDraggingHandle = false;
            _isDraggingCurve = false;
            _isInAdjustmentSequence = false;
            _clickedChildElement = null;
            _draggedSegment = null;
            _upwardBaseY = double.NaN;
            _upwardPixPerPos = double.NaN;
            _downwardBaseY = double.NaN;
            _downwardPixPerPos = double.NaN;
            _baseAdjustmentPosition = -1;
            _minPos = -1;
            _maxPos = -1;
            _prevMouseY = double.NaN;
        }

        // Mouse override: When the mouse is no longer captured, set all drag flags to false and end any active adjustment sequence.
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            // Every OnAdjustmentSequenceBegin sent during a drag is paired with exactly one End
            // here, whichever way capture was lost.
            if (_isInAdjustmentSequence)
            {
                CurveAdjustmentCallback.OnAdjustmentSequenceEnd();
            }

            // This runs for every capture loss, including the release in the mouse up handlers. It
            // is the only place a mouse drag ends.
            ResetMouseDragStatus();
        }

        // Mouse handler: When the mouse moves while a handle is being dragged, send events to the various ICurveAdjustmentCallback methods.
        private void OnMouseMove_AdjustmentHandle(object sender, MouseEventArgs e)
        {
            e.Handled = true; // prevent further fussing by parent FrameworkElements
            if (_isDraggingHandle)
            {
                double activeMouseY = e.GetPosition(this).Y;

                bool mouseWentUp = activeMouseY < _prevMouseY;
                bool mouseWentDown = activeMouseY > _prevMouseY;
                _prevMouseY = activeMouseY;

                // ...you might not have moved...
                if (!mouseWentDown && !mouseWentUp)
                {
                    return;
                }

                //...but if you've moved...
                int posDiff = 0;
                // A drag only counts once the mouse passes one full step beyond its base row, so
                // jitter within a step sends nothing. Example: base 200, 5 pixels per step, mouse
                // at 188 gives round(12 / 5) = 2, so the delta is -2 (upward means a lower
                // position).
                if (mouseWentUp && activeMouseY < _upwardBaseY - _upwardPixPerPos)
                {
                    // The delta is measured from the base row, not the previous mouse row, so it
                    // is the total number of steps since the base. The callback is expected to
                    // treat it relative to the position it reported at mouse down.
                    posDiff = -(int)Math.Round(Math.Abs((activeMouseY - _upwardBaseY) / _upwardPixPerPos), MidpointRounding.AwayFromZero);
                }
                else if (mouseWentDown && activeMouseY > _downwardBaseY + _downwardPixPerPos)
                {
                    posDiff = (int)Math.Round(Math.Abs((activeMouseY - _downwardBaseY) / _downwardPixPerPos), MidpointRounding.AwayFromZero);
                }

                //...AND by so much that it impinges on the next 'position increment threshold'...
                if (posDiff != 0 && CurveAdjustmentCallback != null)
                {
                    if (!_isInAdjustmentSequence)
                    {
                        _isInAdjustmentSequence = true;
                        CurveAdjustmentCallback.OnAdjustmentSequenceBegin();
                    }
                    int actualNewPrimaryPos;
                    bool atLeastOneAdjustmentChanged = false;
                    CurveAdjustmentCallback.OnAdjustmentChange_MouseOnHandle(_draggedSegment.Index, posDiff, out actualNewPrimaryPos, out atLeastOneAdjustmentChanged);

                    // This is checked again because the callback above may release mouse capture.
                    // OnLostMouseCapture then clears the drag state and _draggedSegment.
                    if (_isDraggingHandle)
                    {
                        // The handle's new row is read from _allPointsDictionary, which the
                        // callback may already have rebuilt through AllPoints.
                        double actualSelectedHandlePixelY = _allPointsDictionary[_draggedSegment.GraphX].Y;

                        if (CurveAdjustmentCallback.InstrumentSupportsDualCompression() &&
                            (CurveAdjustmentCallback.GetCurveInputLevel() == CurveInputLevel.Soft ||
                             CurveAdjustmentCallback.GetCurveInputLevel() == CurveInputLevel.Average ||
                             CurveAdjustmentCallback.GetCurveInputLevel() == CurveInputLevel.Loud))
                        {
                            if (atLeastOneAdjustmentChanged)
                            {
                                if (mouseWentUp)
                                {
                                    _upwardBaseY = Math.Min(activeMouseY, actualSelectedHandlePixelY);
                                    _downwardBaseY = activeMouseY;
                                }
                                else if (mouseWentDown)
                                {
                                    _upwardBaseY = activeMouseY;
                                    _downwardBaseY = Math.Max(activeMouseY, actualSelectedHandlePixelY);
                                }
                            }
                        }
                        else
                        {
                            // Once the reported position moves, both bases snap to the curve's new
                            // row at that frequency. Later deltas are then counted from where the
                            // handle is now drawn.
                            if (_baseAdjustmentPosition != actualNewPrimaryPos)
                            {
                                // Our base position has changed. We no longer know which pixel row is the true basePos.
                                // However, we know it's one of two: the mouse's current Y or the curve's Y. One is above, and one is below. We can guess here.
                                _upwardBaseY = actualSelectedHandlePixelY;
                                _downwardBaseY = actualSelectedHandlePixelY;
                                _baseAdjustmentPosition = actualNewPrimaryPos;
                            }
                            else if (atLeastOneAdjustmentChanged)
                            {
                                // We're not at our limit, but due to clicking on the curve, we can end up with our base not lining up with our mouse.
                                // One is at the mouse, and one is at the curve. Determine by direction of drag.
                                if (mouseWentUp)
                                {
                                    _upwardBaseY = activeMouseY;
                                    _downwardBaseY = actualSelectedHandlePixelY;
                                }
                                else if (mouseWentDown)
                                {
                                    _upwardBaseY = actualSelectedHandlePixelY;
                                    _downwardBaseY = activeMouseY;
                                }
                            }
                        }
                        // Pixels per step are computed again from the new base rows, so the scale
                        // keeps matching the distance left to the region bound.
                        _upwardPixPerPos = CalcPixPerPos(true, _draggedSegment.GraphX, _baseAdjustmentPosition, _minPos, _upwardBaseY);
                        _downwardPixPerPos = CalcPixPerPos(false, _draggedSegment.GraphX, _baseAdjustmentPosition, _maxPos, _downwardBaseY);
                    }
                }
            }
        }

        // Mouse handling: Curve version

        private void OnMouseEnter_Curve(object sender, MouseEventArgs e)
        {
            if (CurveAdjustmentCallback == null)
            {
                return;
            }

            CurveAdjustmentCallback.MouseEnterCurve();
        }

        private void OnMouseLeave_Curve(object sender, MouseEventArgs e)
        {
            if (CurveAdjustmentCallback == null)
            {
                return;
            }

            CurveAdjustmentCallback.MouseLeaveCurve();
        }

        private void OnMouseDown_Curve(object sender, MouseButtonEventArgs e)
        {
            if (SuppressMouseAdjustment)
            {
                return;
            }

            if (CurveAdjustmentCallback == null)
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            e.Handled = true;
            bool modShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            bool modCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            if (modShift || modCtrl)
            {
                return;
            }

            // This picks the first spline point at or to the right of the click. If the click is
            // right of every point, the frequency stays 0.
            double clickedX = e.GetPosition(this).X;
            int clickedFrequency = 0;
            foreach (var pair in _allPointsDictionary)
            {
                if (pair.Value.X >= clickedX)
                {
                    clickedFrequency = pair.Key;
                    break;
                }
            }

            // This counts the adjustable frequencies below the clicked frequency. leftmostIndex is
            // the last one below it and rightmostIndex the next one. AdjustableFrequencies must be
            // sorted ascending for this to hold.
            int leftmostIndex = -1;
            int rightmostIndex = AdjustableFrequencies.Count;
            // AdjustableFrequencies is read without a null check, so a left click on the curve
            // needs it to be set.
            foreach (var item in AdjustableFrequencies)
            {
                if (item >= clickedFrequency)
                {
                    rightmostIndex = leftmostIndex + 1;
                    break;
                }
                else
                {
                    leftmostIndex++;
                }
            }
            // Both indices are clamped to 0..lastIndex. A click left of the first handle gives (0,
            // 0), and one right of the last handle gives (last, last).
            int lastIndex = AdjustableFrequencies.Count - 1;
            if (CurveAdjustmentCallback.OnMouseDownOverCurve(Math.Min(lastIndex, Math.Max(0, leftmostIndex)), Math.Min(lastIndex, Math.Max(0, rightmostIndex))))
            {
                // Mouse over curve.

                double clickedY = e.GetPosition(this).Y;
                BeginDragOnCurve(sender as FrameworkElement, clickedY);

                // We just gained focus at that point; fix it.
                _curveAttemptedToGainFocus = true;
                Focus();
                _curveAttemptedToGainFocus = false;
            }
        }

        private void OnMouseMove_Curve(object sender, MouseEventArgs e)
        {
            if (CurveAdjustmentCallback == null)
            {
                return;
            }

            e.Handled = true; // prevent further fussing by parent FrameworkElements
            if (_isDraggingCurve)
            {
                double activeMouseY = e.GetPosition(this).Y;

                bool mouseWentUp = activeMouseY < _prevMouseY;
                bool mouseWentDown = activeMouseY > _prevMouseY;
                _prevMouseY = activeMouseY;

                // ...you might not have moved...
                if (!mouseWentDown && !mouseWentUp)
                {
                    return;
                }

                //...but if you've moved...
                int posDiff = 0;
                if (mouseWentUp && activeMouseY < _upwardBaseY - _upwardPixPerPos)
                {
                    posDiff = -(int)Math.Round(Math.Abs((activeMouseY - _upwardBaseY) / _upwardPixPerPos), MidpointRounding.AwayFromZero);
                }
                else if (mouseWentDown && activeMouseY > _downwardBaseY + _downwardPixPerPos)
                {
                    posDiff = (int)Math.Round(Math.Abs((activeMouseY - _downwardBaseY) / _downwardPixPerPos), MidpointRounding.AwayFromZero);
                }

                //...AND by so much that it impinges on the next 'position increment threshold'...
                if (posDiff != 0)
                {
                    if (!_isInAdjustmentSequence)
                    {
                        _isInAdjustmentSequence = true;
                        CurveAdjustmentCallback.OnAdjustmentSequenceBegin();
                    }

                    bool y;
                    CurveAdjustmentCallback.OnAdjustmentChange_MouseOnCurve(posDiff, out y);
                    // When the last out value is true, both bases move to the mouse, so the next
                    // step is counted from here.
                    if (y)
                    {
                        _upwardBaseY = activeMouseY;
                        _downwardBaseY = activeMouseY;
                    }
                }
            }
        }

        private void OnMouseUp_Curve(object sender, MouseButtonEventArgs e)
        {
            if (CurveAdjustmentCallback == null)
            {
                return;
            }

            e.Handled = true; // prevent further fussing by parent FrameworkElements
            if (_isDraggingCurve)
            {
                // Same as for handles: the release leads to OnLostMouseCapture, which ends the
                // drag.
                _clickedChildElement.ReleaseMouseCapture();
            }
        }

        private void GraphCurveControl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CurveAdjustmentCallback != null)
            {
                CurveAdjustmentCallback.OnCurveLostFocus(_curveAttemptedToGainFocus);
            }
            // The flag is static, so it is shared by all curves and cleared after each use.
            _curveAttemptedToGainFocus = false;
        }




        // COMPONENT: IMC Highlighting COMPONENT

        private static readonly List<FrequencyHighlightRange> _singleSegmentForEntireHighlightRange = new List<FrequencyHighlightRange> { new FrequencyHighlightRange(100, 8000) };
        /// <summary>
        /// This range lies above the extended bound of 10000 used for the curve.
        /// </summary>
        private static readonly List<FrequencyHighlightRange> _singleSegmentForEntireRange_Unhighlighted = new List<FrequencyHighlightRange> { new FrequencyHighlightRange(99999, 100000) };

        //***** DEPENDENCY PROPERTY: Frequency "bands" in which different channels can / can't adjust. **** //
        public static readonly DependencyProperty HighlightRangesProperty = DependencyProperty.Register(
            "HighlightRanges", typeof(List<FrequencyHighlightRange>), typeof(GraphCurveControl), new FrameworkPropertyMetadata(_singleSegmentForEntireHighlightRange, (o, e) => {
                ((GraphCurveControl)o).CreateHighlightSegments();
            }));

        public List<FrequencyHighlightRange> HighlightRanges
        {
            get { return (List<FrequencyHighlightRange>)GetValue(HighlightRangesProperty); }
            set { SetValue(HighlightRangesProperty, value); }
        }

        //***** DEPENDENCY PROPERTY: Used to fully highlight the entire curve. **** //
        public static readonly DependencyProperty IsWholeCurveHighlightedProperty = DependencyProperty.Register(
            "IsWholeCurveHighlighted", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (o, e) => {
                ((GraphCurveControl)o).UpdateHighlightSegmentsAppearance();
            }));
        public bool IsWholeCurveHighlighted
        {
            get { return (bool)GetValue(IsWholeCurveHighlightedProperty); }
            set { SetValue(IsWholeCurveHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsWholeCurveHighlightedTempProperty = DependencyProperty.Register(
            "IsWholeCurveHighlightedTemp", typeof(bool), typeof(GraphCurveControl), new FrameworkPropertyMetadata(false, (o, e) => {
                ((GraphCurveControl)o).UpdateHighlightSegmentsAppearance();
            }));
        public bool IsWholeCurveHighlightedTemp
        {
            get { return (bool)GetValue(IsWholeCurveHighlightedTempProperty); }
            set { SetValue(IsWholeCurveHighlightedTempProperty, value); }
        }

        private void CreateHighlightSegments()
        {
            // Case creating new highlight segments, in which we might have to respond to stuff like dots even in an entirely unhighlighted band.
            List<HighlightSegmentData> newSegmentsList = new List<HighlightSegmentData>();
            // With null ranges, a single range at 99999 to 100000 is used, which leaves a normal
            // curve unhighlighted.
            List<FrequencyHighlightRange> highlightRanges = HighlightRanges ?? _singleSegmentForEntireRange_Unhighlighted;

            var dots = StrokeDashArray;
            bool shouldResetDotsAtEnd = DotsShouldShowAtEndOfCurve;

            int actualFreqEnd = 0;
            int freqPos = _freqMin;
            int highlightIndex = 0;
            // The curve is walked from _freqMin to _freqMax. Gaps before each range become
            // unhighlighted pieces, and each range becomes a highlighted piece. The dash pattern
            // switches to dotted once DotsStartFrequency is passed, and it switches only once.
            while (freqPos < _freqMax && highlightIndex < highlightRanges.Count)
            {
                FrequencyHighlightRange currentRange = highlightRanges[highlightIndex];
                if (currentRange.MinFrequency > freqPos)
                {
                    // When dots must start inside a gap, the gap is split at DotsStartFrequency,
                    // and the rest is then drawn dotted.
                    if (shouldResetDotsAtEnd && currentRange.MinFrequency > DotsStartFrequency)
                    {
                        newSegmentsList.Add(CreateHighlightSegmentData(freqPos, DotsStartFrequency, false, dots, true, out actualFreqEnd));

                        dots = _StrokeDashArray;
                        shouldResetDotsAtEnd = false;

                        freqPos = actualFreqEnd;
                        // continue skips highlightIndex++, so the same range is looked at again
                        // from the new position.
                        if (freqPos < currentRange.MinFrequency)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        //...add data for section.
                        newSegmentsList.Add(CreateHighlightSegmentData(freqPos, currentRange.MinFrequency, false, dots, true, out actualFreqEnd));

                        //...update freq for loop...
                        freqPos = actualFreqEnd;
                        if (shouldResetDotsAtEnd && freqPos > DotsStartFrequency)
                        {
                            dots = _StrokeDashArray;
                            shouldResetDotsAtEnd = false;
                        }
                    }
                }

                // The same split at DotsStartFrequency is applied inside a highlighted range.
                if (shouldResetDotsAtEnd && currentRange.MaxFrequency > DotsStartFrequency)
                {
                    newSegmentsList.Add(CreateHighlightSegmentData(freqPos, DotsStartFrequency, true, dots, true, out actualFreqEnd));
                    dots = _StrokeDashArray;
                    shouldResetDotsAtEnd = false;
                    freqPos = actualFreqEnd;

                    // If the split stopped before the range end, the range is looked at again. The
                    // gap test no longer applies because freqPos is past MinFrequency.
                    if (freqPos < currentRange.MaxFrequency)
                    {
                        continue;
                    }
                }
                else
                {
                    //...add data for section.
                    newSegmentsList.Add(CreateHighlightSegmentData(freqPos, currentRange.MaxFrequency, true, dots, true, out actualFreqEnd));

                    //...update freq for loop...
                    freqPos = actualFreqEnd;
                    if (freqPos > DotsStartFrequency && shouldResetDotsAtEnd)
                    {
                        dots = _StrokeDashArray;
                        shouldResetDotsAtEnd = false;
                    }
                }

                highlightIndex++;
            }

            // The stretch after the last range is unhighlighted, and it is split at
            // DotsStartFrequency if dots are still due.
            if (freqPos < _freqMax)
            {
                if (shouldResetDotsAtEnd && freqPos < DotsStartFrequency)
                {
                    newSegmentsList.Add(CreateHighlightSegmentData(freqPos, DotsStartFrequency, false, dots, true, out actualFreqEnd));
                    dots = _StrokeDashArray;
                    shouldResetDotsAtEnd = false;
                    freqPos = actualFreqEnd;
                }

                if (freqPos < _freqMax)
                {
                    newSegmentsList.Add(CreateHighlightSegmentData(freqPos, _freqMax, false, dots, true, out actualFreqEnd));
                    freqPos = actualFreqEnd;
                }
            }

            _highlightSegments.ReplaceContents(newSegmentsList);
        }

        private HighlightSegmentData CreateHighlightSegmentData(int freqStart, int freqEnd, bool isHighlighted, DoubleCollection strokeDashArray, bool roundToNextPoint, out int actualFreqEnd)
        {
            var newPoints = GetPointCollectionForSection(freqStart, freqEnd, roundToNextPoint, out actualFreqEnd);

            return new HighlightSegmentData(this)
            {
                Points = newPoints,
                StrokeDashArray = strokeDashArray,
                IsHighlighted = isHighlighted
            };
        }


        private void UpdateHighlightSegmentsAppearance()
        {
            if (HighlightSegments != null)
            {
                foreach (var item in HighlightSegments)
                {
                    item.FirePropertyChanged_AppearanceProperties();
                }
            }
        }


        // Property: Container for the display pieces of a curve. A curve can be multiple paths - e.g. some segments of a given curve slide if you adjust one subset of channels, and some don't. These are HighlightSegmentData's.
        // Color of a HighlightSegmentData object can be based on IMC location - sometimes segments are unhighlightable, have negative max gains, etc.
        private ObservableCollectionEx<HighlightSegmentData> _highlightSegments = new ObservableCollectionEx<HighlightSegmentData>();
        public ObservableCollection<HighlightSegmentData> HighlightSegments
        {
            get { return _highlightSegments; }
        }



        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }


        //***** INTERFACE: Graph Curve Control Callback **** //
        public interface ICurveAdjustmentCallback
        {
            bool InstrumentSupportsDualCompression();
            CurveInputLevel GetCurveInputLevel();

            // Called when an adjustment handle is clicked
            bool OnMouseDownOverHandle(int index, bool shift, bool ctrl, out int curPos, out int maxPos, out int minPos);

            // Called when the control receives a keyboard event flagging a change to which handle is selected
            void OnKeyboardSelectNextAdjustment(bool rightward);

            // Called when the mouse enters or leaves the curve
            void MouseEnterCurve();
            void MouseLeaveCurve();

            // Called when the curve is first clicked, with the adjustable segments on either side of the clicked position
            bool OnMouseDownOverCurve(int leftIdx, int rightIndex);

            // Called when a handle is double-clicked
            void OnMouseDoubleClickOverHandle(int idx);

            // Called when a change sequence occurs on this curve for an adjustable segment handle.
            void OnAdjustmentSequenceBegin();
            void OnAdjustmentChange_MouseOnHandle(int idxPrimaryHandle, int positionDelta, out int actualNewPrimaryPos, out bool atLeastOneAdjustmentChanged);
            void OnAdjustmentChange_MouseOnCurve(int positionDelta, out bool atLeastOneAdjustmentChanged);
            void OnAdjustmentChange_Keypress(int positionDelta);
            void OnAdjustmentSequenceEnd();

            // Retrieves text for a tooltip
            string GetTooltipText(int index);

            void OnCurveLostFocus(bool otherCurveGainedFocus);
        }
    }
}
