/*
 * Draws a filled region from graph-space points. UpdateAllPoints converts each point in AllPoints
 * to pixels through the enclosing GraphControl's axes and stores the result in Points, which the
 * bound XAML reads. Conversion reruns when AllPoints changes and when the GraphControl's
 * ArrangeCompletedBindingObject changes; the latter reaches this control through the private bound
 * PerformLayout property, so the shape follows range and size changes. The GraphControl is looked
 * up on the first LayoutUpdated, and until then conversions do nothing. ActualCurveVisibility
 * combines a nullable override with a default flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    public partial class GraphRegionControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until the first LayoutUpdated, and it can stay null in design mode.
        /// </summary>
        private GraphControl _graphControl;
        /// <summary>
        /// Pixel-space copy of AllPoints, replaced by a new collection on each update; null before
        /// the first successful update.
        /// </summary>
        private PointCollection _allPointsConverted;

        #region Properties
        internal GraphControl GraphControl
        {
            get { return _graphControl; }
        }
        #endregion

        #region Dependency Properties
        // This is a list of points that determines the shape of the polygon to be drawn.
        public static readonly DependencyProperty AllPointsProperty = DependencyProperty.Register(
            "AllPoints", typeof(PointCollection), typeof(GraphRegionControl),
            new FrameworkPropertyMetadata(new PointCollection(),
            delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {

				((GraphRegionControl)o).UpdateAllPoints();
            }));
        
        /// <summary>
        /// The change callbacks for Fill, Stroke and StrokeThickness do nothing, because these
        /// values need no point conversion.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill", typeof(Brush), typeof(GraphRegionControl),//This controls the color fill of the polygon we're drawing
            new FrameworkPropertyMetadata(Brushes.Black,//this controls the default.
            delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
			{

            }));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(GraphRegionControl),//this controls the stroke of the polygon.
            new FrameworkPropertyMetadata(Brushes.Black,
            delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
			{

			}));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(GraphRegionControl),
            new FrameworkPropertyMetadata(0.0,
            delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
			{

			}));

        // This tells the graph to layout correctly when it's range changes.
        private static readonly DependencyProperty PerformLayoutProperty = DependencyProperty.Register(
            "PerformLayout", typeof(int), typeof(GraphRegionControl),
            new FrameworkPropertyMetadata(
            delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
                ((GraphRegionControl)o).UpdateAllPoints();
            }));

        /// <summary>
        /// Set this to true if you'd like the line to be visible whenever it's not turned off by visibilityOverride.
        /// </summary>
        public static readonly DependencyProperty DefaultVisibilityProperty = DependencyProperty.Register(
            "DefaultVisibility", typeof(bool), typeof(GraphRegionControl),
            new FrameworkPropertyMetadata(true, delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
			{
				((GraphRegionControl)o).OnPropertyChanged("ActualCurveVisibility");
			}));

        /// <summary>
        /// Set this to true the line is visible, false if you'd like to turn it off.
        /// </summary>
        public static readonly DependencyProperty VisibilityOverrideProperty = DependencyProperty.Register(
            "VisibilityOverride", typeof(bool?), typeof(GraphRegionControl),
            new FrameworkPropertyMetadata(null, delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
			{
				((GraphRegionControl)o).OnPropertyChanged("ActualCurveVisibility");
			}));
        #endregion

        /// <summary>
        /// LayoutUpdated fires after every layout pass; this flag limits the setup to the first
        /// one.
        /// </summary>
        private bool JustLoaded = true;
        #region Constructors
        /// <summary>
        /// The handler stays subscribed, but after its first run it returns at once.
        /// </summary>
        public GraphRegionControl()
        {
            InitializeComponent();
            this.LayoutUpdated += new System.EventHandler(GraphRegionControl_LayoutUpdated);
        }

        private void GraphRegionControl_LayoutUpdated(object sender, System.EventArgs e)
        {
            if (JustLoaded)
            {
                JustLoaded = false;
			    _graphControl = GraphControl.FindOuterGraphControl(this);
                if (_graphControl == null && DesignerProperties.GetIsInDesignMode(this) == false)
                {
                    // A missing GraphControl is tolerated only in the designer; at runtime it is
                    // an error.
                    throw new System.InvalidOperationException("GraphRegionControl must be a descendant of GraphControl.");
                }

                // Bind the render of the element to the callback in the GraphControl.
                Binding b = new Binding("ArrangeCompletedBindingObject");
                // Every time the GraphControl raises a change for ArrangeCompletedBindingObject,
                // the bound PerformLayout value updates and its callback reconverts the points.
                b.Source = _graphControl;

                SetBinding(GraphRegionControl.PerformLayoutProperty, b);
                
                // Conversions requested before this point were skipped because _graphControl was
                // null, so the points are converted here explicitly.
                UpdateAllPoints();
            }
        }
        #endregion
        
        #region Property Changed Support
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region UpdateAllPoints
        /// <summary>
        /// In order for us to be able to call ToPix only once, we need to convert our points over.
        /// </summary>
        private void UpdateAllPoints()
        {
            // Before the GraphControl is found, or when there are no points, the method returns
            // early and Points keeps its previous collection.
            if (_graphControl == null || AllPoints == null)
            {
                return;
            }

            _allPointsConverted = new PointCollection();
            foreach (Point p in AllPoints)
            {
                double xPos = _graphControl.XAxis.ToPix(p.X);
                double yPos = _graphControl.YAxis.ToPix(p.Y);
                // A y value that converts to negative infinity is pinned to the pixel position of
                // the axis minimum, so the polygon keeps a finite vertex.
                if (double.IsNegativeInfinity(yPos))
                {
                    yPos = _graphControl.YAxis.ToPix(_graphControl.YAxis.Min);
                }
                _allPointsConverted.Add(new Point(xPos, yPos));
            }

            // Points has no setter; raising its name makes bindings read the new collection.
            OnPropertyChanged("Points");
        }
        #endregion

        #region Properties
        public PointCollection Points
        {
            get { return this._allPointsConverted; }
        }
        
        /// <summary>
        /// The setter also raises AllPoints through INotifyPropertyChanged. The conversion itself
        /// runs in the dependency property callback, which also fires when the value arrives by
        /// binding and bypasses this setter.
        /// </summary>
        public PointCollection AllPoints
        {
            get { return (PointCollection)GetValue(GraphRegionControl.AllPointsProperty); }
            set
            {
                SetValue(GraphRegionControl.AllPointsProperty, value);
                OnPropertyChanged("AllPoints");
            }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(GraphRegionControl.FillProperty); }
            set { SetValue(GraphRegionControl.FillProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(GraphRegionControl.StrokeProperty); }
            set { SetValue(GraphRegionControl.StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(GraphRegionControl.StrokeThicknessProperty); }
            set { SetValue(GraphRegionControl.StrokeThicknessProperty, value); }
        }

        private int PerformLayout { get { return (int)GetValue(GraphRegionControl.PerformLayoutProperty); } set { SetValue(GraphRegionControl.PerformLayoutProperty, value); } }

        /// <summary>
        /// Set this to true to make this GraphRegion visible.
        /// </summary>
        public bool DefaultVisibility
        {
            get { return (bool)GetValue(GraphRegionControl.DefaultVisibilityProperty); }
            set { SetValue(GraphRegionControl.DefaultVisibilityProperty, value); }
        }
        /// <summary>
        /// Set this to false to turn off the visibility of the GraphRegion, no matter what the defaultVisibility is set to.
        /// </summary>
        public bool? VisibilityOverride
        {
            get { return (bool?)GetValue(GraphRegionControl.VisibilityOverrideProperty); }
            set { SetValue(GraphRegionControl.VisibilityOverrideProperty, value); }
        }

        /// <summary>
        /// A non-null override wins: true gives Visible and false gives Collapsed. A null override
        /// falls back to DefaultVisibility, so null plus false gives Collapsed. The callbacks for
        /// both properties raise this name.
        /// </summary>
        public Visibility ActualCurveVisibility
        {
            get
            {
                if (VisibilityOverride != null)
                {
                    if (VisibilityOverride == false)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    if (!DefaultVisibility)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }
        }

        #endregion
    }
}
