/*
 * Draws a quarter-circle progress gauge for automatic acclimation: a pie filled up to the current
 * angle, plus a curved arrow, mirrored horizontally for the right side. Every shape is built in
 * code by cutting a fixed quarter pie and arrow path with a triangular wedge from
 * GetIntersectingGeometry. The wedge's angle grows counter-clockwise from the pie's horizontal
 * edge. Changes to Degrees or StartAt45Degrees rebuild all three shapes through UpdateGeometries,
 * and Side changes reapply the mirror transform; the constructor runs both once so the default
 * values are drawn. When StartAt45Degrees is set, the active range shrinks to the 45–90 degree
 * half of the pie and arrow.
 */
using ProFit.Framework.Components;
using System;
using System.Windows;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Interaction logic for AutoAccProgressControl.xaml
    /// </summary>
    public partial class AutoAccProgressControl
    {
        #region | DependencyProperty Defs |

        /// <summary>
        /// Whether the gauge should be drawn using smaller graphics.
        /// </summary>
        public static readonly DependencyProperty SmallIconModeProperty = DependencyProperty.Register("SmallIconMode", typeof(Boolean), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Only Right mirrors the control; Binaural, which is the default, and Left draw it
        /// unflipped.
        /// </summary>
        public static readonly DependencyProperty SideProperty = DependencyProperty.Register("Side", typeof(FittingSide), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(FittingSide.Binaural, (o, e) => { (o as AutoAccProgressControl).UpdateOrientationForSide(); }));

        /// <summary>
        /// The side currently shown.
        /// </summary>
        public static readonly DependencyProperty CurrentSideProperty = DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(FittingSide.Left, (o, e) => { }));

        /// <summary>
        /// The current progress in degrees.
        /// </summary>
        public static readonly DependencyProperty DegreesProperty = DependencyProperty.Register("Degrees", typeof(double), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(0.0, (o, e) => { (o as AutoAccProgressControl).UpdateGeometries(); }));

        /// <summary>
        /// Whether the active range starts at 45 degrees.
        /// </summary>
        public static readonly DependencyProperty StartAt45DegreesProperty = DependencyProperty.Register("StartAt45Degrees", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false, (o, e) => { (o as AutoAccProgressControl).UpdateGeometries(); }));

        /// <summary>
        /// Determines whether the feature is in setup.
        /// </summary>
        public static readonly DependencyProperty IsInSetupProperty = DependencyProperty.Register("IsInSetup", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Determines whether the feature is actively in progress.
        /// </summary>
        public static readonly DependencyProperty IsInProgressProperty = DependencyProperty.Register("IsInProgress", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Determines whether start level is level two.
        /// </summary>
        public static readonly DependencyProperty StartLevelIsTwoProperty = DependencyProperty.Register("StartLevelIsTwo", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));          
        #endregion | DependencyProperty Defs |

        /// <summary>
        /// Length of the wedge's sides, far beyond the pie's radius of 58, so for angles up to 90
        /// the wedge covers the whole slice of pie it selects.
        /// </summary>
        private const double _intersectingPathRadius = 1000;

        public AutoAccProgressControl()
        {
            this.InitializeComponent();

            // Must follow InitializeComponent, because these calls write to the named path
            // elements that it creates.
            this.UpdateGeometries();
            this.UpdateOrientationForSide();
        }

        public bool SmallIconMode
        {
            get { return (Boolean)this.GetValue(SmallIconModeProperty); }
            set { this.SetValue(SmallIconModeProperty, value); }
        }

        public FittingSide Side
        {
            get { return (FittingSide)this.GetValue(SideProperty); }
            set { this.SetValue(SideProperty, value); }
        }

        private void UpdateOrientationForSide()
        {
            // Control needs to be flipped for right side
            this.RenderTransform = new ScaleTransform(this.Side == FittingSide.Right ? -1 : 1, 1);
        }

        public FittingSide CurrentSide
        {
            get { return (FittingSide)this.GetValue(CurrentSideProperty); }
            set { this.SetValue(CurrentSideProperty, value); }
        }

        public double Degrees
        {
            get { return (double)this.GetValue(DegreesProperty); }
            set { this.SetValue(DegreesProperty, value); }
        }

        public bool StartAt45Degrees
        {
            get { return (bool)this.GetValue(StartAt45DegreesProperty); }
            set { this.SetValue(StartAt45DegreesProperty, value); }
        }

        public bool IsInSetup
        {
            get { return (bool)this.GetValue(IsInSetupProperty); }
            set { this.SetValue(IsInSetupProperty, value); }
        }

        public bool IsInProgress
        {
            get { return (bool)this.GetValue(IsInProgressProperty); }
            set { this.SetValue(IsInProgressProperty, value); }
        }

        public bool StartLevelIsTwo
        {
            get { return (bool)this.GetValue(StartLevelIsTwoProperty); }
            set { this.SetValue(StartLevelIsTwoProperty, value); }
        }

        /// <summary>
        /// Rebuilds all three shapes on each call, and each path gets its own newly built geometry
        /// object.
        /// </summary>
        private void UpdateGeometries()
        {
            this._pieSlicePath.Data = this.CreateCurrentProgressPieSliceGeometry();
            this._activeArrowGeometry.Data = this.CreateActiveRangeArrowGeometry();
            this._activePieGeometry.Data = this.CreateActiveRangePieGeometry();
        }

        /// <summary>
        /// Keeps the part of the active pie between 0 and Degrees. Example: Degrees 60 gives a 0–60
        /// slice normally, but with StartAt45Degrees the active pie is 45–90, so only 45–60
        /// remains, and any Degrees of 45 or less yields an empty shape.
        /// </summary>
        private Geometry CreateCurrentProgressPieSliceGeometry()
        {
            var chart = new CombinedGeometry();
            chart.GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Intersect;
            chart.Geometry1 = this.CreateActiveRangePieGeometry();
            chart.Geometry2 = this.GetIntersectingGeometry(this.Degrees);

            return chart;
        }

        /// <summary>
        /// Without StartAt45Degrees, nothing is cut (Geometry.Empty); otherwise the 0–45 wedge is
        /// removed, leaving only the arrow's part above the 45 degree ray.
        /// </summary>
        public Geometry CreateActiveRangeArrowGeometry()
        {
            var chart = new CombinedGeometry();
            chart.GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Exclude;
            chart.Geometry1 = this.FullArrowGeometry;
            chart.Geometry2 = StartAt45Degrees ? this.GetIntersectingGeometry(45) : Geometry.Empty;

            return chart;
        }

        public Geometry FullArrowGeometry
        {
            get
            {
                // Parsed anew on each access, as are the pie shapes below, so every caller gets a
                // separate geometry object.
                return Geometry.Parse("M69,74A65,65,0,0,0,10,3L10,0 0,5 10,10 10,7A65,65,0,0,1,65,74z");
            }
        }

        /// <summary>
        /// Chooses the shape that both the progress slice and the shaded active range are cut from.
        /// </summary>
        public Geometry CreateActiveRangePieGeometry()
        {
            if (!StartAt45Degrees)
                return this.FullPieGeometry;
            return this.SecondEigthPieGeometry; 
        }

        public Geometry FullPieGeometry
        {
            get
            {
                // Quarter disc of radius 58 centred at (0,74), running from straight up at (0,16)
                // clockwise to straight right at (58,74).
                return Geometry.Parse("M0,74L0,16 0,16A58,58,0,0,1,58,74z");
            }
        }

        /// <summary>
        /// Intersecting with the 45 degree wedge keeps the half next to the horizontal edge, from 0
        /// to 45.
        /// </summary>
        public Geometry FirstEigthPieGeometry
        {
            get
            {
                var chart = new CombinedGeometry();
                chart.GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Intersect;
                chart.Geometry1 = this.FullPieGeometry;
                chart.Geometry2 = this.GetIntersectingGeometry(45);

                return chart;
            }
        }

        /// <summary>
        /// Exclude removes that same wedge, keeping 45 to 90; this is the active range when
        /// StartAt45Degrees is set.
        /// </summary>
        public Geometry SecondEigthPieGeometry
        {
            get
            {
                var chart = new CombinedGeometry();
                chart.GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Exclude;
                chart.Geometry1 = this.FullPieGeometry;
                chart.Geometry2 = this.GetIntersectingGeometry(45);

                return chart;
            }
        }

        public Geometry FortyFiveDegreeLineGeometry
        {
            get
            {
                var chart = new CombinedGeometry();
                chart.GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Intersect;
                chart.Geometry1 = this.FullPieGeometry;
                // (58,16) lies 58 right of and 58 above the centre, so this triangle's first edge
                // is the 45 degree ray, and the clipped result is a narrow wedge just above it.
                chart.Geometry2 = Geometry.Parse("M 0 74 L 58 16 L 58 0.5 Z");
                return chart;
            }
        }
        /// <summary>
        /// Builds a triangle that starts just right of the pie centre, runs along the ray at the
        /// given angle and returns to the horizontal, with both sides 1000 long. Example: 30
        /// degrees puts the ray tip at about (866, -426), so intersecting it with the pie keeps the
        /// pie's 0–30 part.
        /// </summary>
        private Geometry GetIntersectingGeometry(double degrees)
        {
            // Converts degrees to radians, as Math.Cos and Math.Sin expect.
            var cuttingOut = Math.PI * degrees / 180.0;
            PathGeometry subtractGeo = new PathGeometry();
            subtractGeo.Figures = new PathFigureCollection()
            {
                new PathFigure(new Point(.01, 74), new PathSegmentCollection() 
                  {
                                new LineSegment(new Point(.01 + Math.Cos(cuttingOut) * _intersectingPathRadius, 74 - Math.Sin(cuttingOut) * _intersectingPathRadius), true),
                                new LineSegment(new Point(_intersectingPathRadius + .01, 74), true),
                  }, true)
            };
            return subtractGeo;
        }
    }
}
