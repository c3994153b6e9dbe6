using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// The graph the fitting, audiogram and counseling views draw on (no file held it; written from
    /// the files that use it: GraphPanel, GraphItemsPanel, GraphCurveControl, GraphRegionControl,
    /// the converters, the legends and the graph views). Children are placed in graph units through
    /// the attached X, Y, Width and Height (X on a logarithmic frequency axis, or a linear one where
    /// IsXAxisLinear is set; Y on a linear axis over YAxisData); a child with no X fills the
    /// control. The plot starts at LeftMargin, TopMargin; the rectangles of CalculateLayoutBounds
    /// are relative to the plot.
    /// </summary>
    public class GraphControl : Panel
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.RegisterAttached(
            "X", typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty YProperty = DependencyProperty.RegisterAttached(
            "Y", typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static new readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached(
            "Width", typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static new readonly DependencyProperty HeightProperty = DependencyProperty.RegisterAttached(
            "Height", typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static readonly DependencyProperty PanelZOrderProperty = DependencyProperty.RegisterAttached(
            "PanelZOrder", typeof(int), typeof(GraphControl), new PropertyMetadata(0, (d, e) => { if (d is UIElement element) { Panel.SetZIndex(element, (int)e.NewValue); } }));

        public static readonly DependencyProperty MinXProperty = DependencyProperty.Register(
            nameof(MinX), typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange, OnAxisChanged));

        public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register(
            nameof(MaxX), typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange, OnAxisChanged));

        public static readonly DependencyProperty IsXAxisLinearProperty = DependencyProperty.Register(
            nameof(IsXAxisLinear), typeof(bool), typeof(GraphControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange,
                (d, e) => { ((GraphControl)d)._xAxis = (bool)e.NewValue ? new LinearAxis() : new LogarithmicAxis(); OnAxisChanged(d, e); }));

        public static readonly DependencyProperty YAxisDataProperty = DependencyProperty.Register(
            nameof(YAxisData), typeof(VerticalAxisData), typeof(GraphControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange, OnAxisChanged));

        public static readonly DependencyProperty LeftMarginProperty = DependencyProperty.Register(
            nameof(LeftMargin), typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty TopMarginProperty = DependencyProperty.Register(
            nameof(TopMargin), typeof(double), typeof(GraphControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty CurveStrokeThicknessProperty = DependencyProperty.Register(
            nameof(CurveStrokeThickness), typeof(double), typeof(GraphControl), new PropertyMetadata(1d));

        public static readonly DependencyProperty NonHighlightedCurveSegmentOpacityProperty = DependencyProperty.Register(
            nameof(NonHighlightedCurveSegmentOpacity), typeof(double), typeof(GraphControl), new PropertyMetadata(1d));

        public static readonly DependencyProperty ArrangeCompletedBindingObjectProperty = DependencyProperty.Register(
            nameof(ArrangeCompletedBindingObject), typeof(int), typeof(GraphControl), new PropertyMetadata(0));

        private IAxis _xAxis = new LogarithmicAxis();
        private readonly IAxis _yAxis = new LinearAxis();
        private Size _size;

        /// <summary>
        /// Raised when the legend items of this graph change (LegendHelper fires it).
        /// </summary>
        public event EventHandler LegendItemsChanged;

        public static void SetX(UIElement element, double value) => element.SetValue(XProperty, value);
        public static double GetX(UIElement element) => (double)element.GetValue(XProperty);
        public static void SetY(UIElement element, double value) => element.SetValue(YProperty, value);
        public static double GetY(UIElement element) => (double)element.GetValue(YProperty);
        public static void SetWidth(UIElement element, double value) => element.SetValue(WidthProperty, value);
        public static double GetWidth(UIElement element) => (double)element.GetValue(WidthProperty);
        public static void SetHeight(UIElement element, double value) => element.SetValue(HeightProperty, value);
        public static double GetHeight(UIElement element) => (double)element.GetValue(HeightProperty);
        public static void SetPanelZOrder(UIElement element, int value) => element.SetValue(PanelZOrderProperty, value);
        public static int GetPanelZOrder(UIElement element) => (int)element.GetValue(PanelZOrderProperty);

        public double MinX { get => (double)GetValue(MinXProperty); set => SetValue(MinXProperty, value); }
        public double MaxX { get => (double)GetValue(MaxXProperty); set => SetValue(MaxXProperty, value); }
        public bool IsXAxisLinear { get => (bool)GetValue(IsXAxisLinearProperty); set => SetValue(IsXAxisLinearProperty, value); }
        public VerticalAxisData YAxisData { get => (VerticalAxisData)GetValue(YAxisDataProperty); set => SetValue(YAxisDataProperty, value); }
        public double LeftMargin { get => (double)GetValue(LeftMarginProperty); set => SetValue(LeftMarginProperty, value); }
        public double TopMargin { get => (double)GetValue(TopMarginProperty); set => SetValue(TopMarginProperty, value); }
        public double CurveStrokeThickness { get => (double)GetValue(CurveStrokeThicknessProperty); set => SetValue(CurveStrokeThicknessProperty, value); }
        public double NonHighlightedCurveSegmentOpacity { get => (double)GetValue(NonHighlightedCurveSegmentOpacityProperty); set => SetValue(NonHighlightedCurveSegmentOpacityProperty, value); }

        /// <summary>
        /// The count of arranges, raised after each, so bindings to it (the curves' int
        /// PerformLayout, the converters' multi-bindings) rebuild their points.
        /// </summary>
        public int ArrangeCompletedBindingObject { get => (int)GetValue(ArrangeCompletedBindingObjectProperty); private set => SetValue(ArrangeCompletedBindingObjectProperty, value); }

        public IAxis XAxis => _xAxis;
        public IAxis YAxis => _yAxis;

        /// <summary>
        /// The vertical offset of the plot in graph units: the value at its top edge.
        /// </summary>
        public double VpOffset => YAxisData?.Min ?? 0;

        /// <summary>
        /// The plot's size in pixels, from the size the graph was last given in arrange, or in
        /// measure where that is finite (ActualWidth and ActualHeight are set only after arrange).
        /// </summary>
        public double GraphWidthPix => Math.Max(0, _size.Width - LeftMargin);
        public double GraphHeightPix => Math.Max(0, _size.Height - TopMargin);

        /// <summary>
        /// The nearest GraphControl above the element (the element itself excluded), or null.
        /// </summary>
        public static GraphControl FindOuterGraphControl(DependencyObject element)
        {
            DependencyObject current = element == null ? null : GetParent(element);
            while (current != null && !(current is GraphControl))
            {
                current = GetParent(current);
            }
            return current as GraphControl;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            return (element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null)
                ?? LogicalTreeHelper.GetParent(element);
        }

        public void FireLegendItemsChanged()
        {
            LegendItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives an element its pixel size from its Width and Height in graph units, where set: X - Width / 2
        /// to X + Width / 2, or X to X + Width where it is a left-aligned bar (see CalculateLayoutBounds),
        /// and Y - Height to Y.
        /// </summary>
        public void ProcessWidthAndHeight(FrameworkElement element)
        {
            UpdateAxes();
            double x = GetX(element), width = GetWidth(element);
            if (!double.IsNaN(x) && !double.IsNaN(width))
            {
                element.Width = IsLeftAligned(element)
                    ? Math.Abs(_xAxis.ToPix(x + width) - _xAxis.ToPix(x))
                    : Math.Abs(_xAxis.ToPix(x + width / 2) - _xAxis.ToPix(x - width / 2));
            }
            double y = GetY(element), height = GetHeight(element);
            if (!double.IsNaN(y) && !double.IsNaN(height))
            {
                element.Height = Math.Abs(_yAxis.ToPix(y) - _yAxis.ToPix(y - height));
            }
        }

        /// <summary>
        /// The rectangle, relative to the plot, of an element centred on its X, or starting at it where
        /// the element has a Width and is aligned left (a bar over its band); vertically centred on its
        /// Y, or with Y as its top edge where a Height is set (the height reaches down from Y, as the
        /// real-time bars give it). A coordinate not set leaves the element at 0 on that axis.
        /// </summary>
        public Rect CalculateLayoutBounds(FrameworkElement element, Size desiredSize)
        {
            UpdateAxes();
            double x = GetX(element), y = GetY(element), height = GetHeight(element);
            double left = double.IsNaN(x) ? 0 : IsLeftAligned(element) ? _xAxis.ToPix(x) : _xAxis.ToPix(x) - desiredSize.Width / 2;
            double top = 0;
            if (!double.IsNaN(y))
            {
                top = double.IsNaN(height) ? _yAxis.ToPix(y) - desiredSize.Height / 2 : _yAxis.ToPix(y);
            }
            return new Rect(new Point(left, top), desiredSize);
        }

        private static bool IsLeftAligned(FrameworkElement element)
        {
            return element.HorizontalAlignment == HorizontalAlignment.Left && !double.IsNaN(GetWidth(element));
        }

        /// <summary>
        /// A panel nested in an element of the graph is placed again only when its own size changes:
        /// an axis change sizes the graph's elements again and measures and arranges each such panel
        /// again (not those of an inner graph).
        /// </summary>
        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GraphControl)d).InvalidateMeasure();
            InvalidateItemsPanels(d);
        }

        private static void InvalidateItemsPanels(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is GraphControl)
                {
                    continue;
                }
                if (child is GraphItemsPanel panel)
                {
                    panel.InvalidateMeasure();
                    panel.InvalidateArrange();
                }
                InvalidateItemsPanels(child);
            }
        }

        private void UpdateAxes()
        {
            _xAxis.SetAxisData(MinX, MaxX, GraphWidthPix);
            if (YAxisData != null)
            {
                _yAxis.SetAxisData(YAxisData.Min, YAxisData.Max, GraphHeightPix);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _size = new Size(double.IsInfinity(availableSize.Width) ? _size.Width : availableSize.Width, double.IsInfinity(availableSize.Height) ? _size.Height : availableSize.Height);
            foreach (UIElement child in InternalChildren)
            {
                if (child is FrameworkElement element)
                {
                    ProcessWidthAndHeight(element);
                }
                child.Measure(availableSize);
            }
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _size = finalSize;
            UpdateAxes();
            foreach (UIElement child in InternalChildren)
            {
                if (child is FrameworkElement element && !double.IsNaN(GetX(element)))
                {
                    Rect bounds = CalculateLayoutBounds(element, element.DesiredSize);
                    bounds.Offset(LeftMargin, TopMargin);
                    element.Arrange(bounds);
                }
                else
                {
                    child.Arrange(new Rect(finalSize));
                }
            }
            ArrangeCompletedBindingObject++;
            return finalSize;
        }
    }
}
