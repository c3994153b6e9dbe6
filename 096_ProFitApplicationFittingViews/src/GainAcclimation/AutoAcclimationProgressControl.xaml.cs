/*
 * Draws a quarter-circle progress indicator for automatic acclimation: a pie and an arc-shaped
 * arrow whose filled slice grows with Degrees. Every shape is built in code and assigned to named
 * path elements from the XAML. Changing Degrees or StartAt45Degrees rebuilds all of them through
 * UpdateGeometries, and changing Side mirrors the whole control. Slices are cut by intersecting or
 * excluding a large triangular wedge from GetIntersectingGeometry, whose apex sits at the pie's
 * corner, so an angle maps directly to a sector of the pie. The remaining dependency properties
 * are only stored here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    /// <summary> Interaction logic for AutoAccProgressControl.xaml </summary>
    public partial class AutoAccProgressControl : UserControl
    {
        /// <summary>
        /// Length of the wedge's two long edges. It is far larger than the 58 and 65 unit radii of
        /// the pie and arrow paths, so the wedge covers everything within its angle range.
        /// </summary>
        private const double _intersectingPathRadius = 1000.0;

        public AutoAccProgressControl()
        {
            // Must run first because it sets the named path elements that UpdateGeometries writes
            // to. Default property values raise no change callbacks, so geometry and orientation
            // have to be set explicitly here.
            this.InitializeComponent();
            UpdateGeometries();
            UpdateOrientationForSide();
        }

        public bool SmallIconMode
        {
            get { return (bool)GetValue(SmallIconModeProperty); }
            set { SetValue(SmallIconModeProperty, value); }
        }

        public FittingSide Side
        {
            get { return (FittingSide)GetValue(SideProperty); }
            set { SetValue(SideProperty, value); }
        }

        private void UpdateOrientationForSide()
        {
            // A scale of -1 on X mirrors the control horizontally for the right side, while Left
            // and any other value keep a scale of 1. Each change replaces the earlier transform
            // with a new one.
            this.RenderTransform = new ScaleTransform(Side == FittingSide.Right ? -1 : 1, 1);
        }

        public FittingSide CurrentSide
        {
            get { return (FittingSide)GetValue(CurrentSideProperty); }
            set { SetValue(CurrentSideProperty, value); }
        }

        public double Degrees
        {
            get { return (double)GetValue(DegreesProperty); }
            set { SetValue(DegreesProperty, value); }
        }

        public bool StartAt45Degrees
        {
            get { return (bool) GetValue(StartAt45DegreesProperty); }
            set { SetValue(StartAt45DegreesProperty, value);}
        }

        public bool IsInSetup
        {
            get { return (bool) GetValue(IsInSetupProperty); } 
            set { SetValue(IsInSetupProperty, value);}
        }

        public bool IsInProgress
        {
            get { return (bool)GetValue(IsInProgressProperty); }
            set { SetValue(IsInProgressProperty, value); }
        }

        public bool StartLevelIsTwo
        {
            get { return (bool)GetValue(StartLevelIsTwoProperty); }
            set { SetValue(StartLevelIsTwoProperty, value); }
        }

        private void UpdateGeometries()
        {
            // All three shapes are rebuilt together because each depends on StartAt45Degrees, and
            // the slice also depends on Degrees.
            _pieSlicePath.Data = CreateCurrentProgressPieSliceGeometry();
            _activeArrowGeometry.Data = CreateActiveRangeArrowGeometry();
            _activePieGeometry.Data = CreateActiveRangePieGeometry();
        }

        private Geometry CreateCurrentProgressArrowSliceGeometry()
        {
            // Works like the pie slice below, applied to the active arrow: it keeps the part of
            // the arrow inside the wedge from 0 up to Degrees.
            CombinedGeometry baseGeometry = new CombinedGeometry()
            {
                GeometryCombineMode = GeometryCombineMode.Intersect,
                Geometry1 = CreateActiveRangeArrowGeometry(),
                Geometry2 = GetIntersectingGeometry(Degrees)
            };
            return baseGeometry;
        }

        private Geometry CreateCurrentProgressPieSliceGeometry()
        {
            // The progress slice is the active pie cut down to the wedge between the bottom edge
            // (0 degrees) and Degrees. For example, with StartAt45Degrees set and Degrees at 60,
            // the active pie spans 45 to 90 and the result is the 45 to 60 band. With Degrees at
            // or below 45 the slice is empty.
            CombinedGeometry baseGeometry = new CombinedGeometry()
            {
                GeometryCombineMode = GeometryCombineMode.Intersect,
                Geometry1 = CreateActiveRangePieGeometry(),
                Geometry2 = GetIntersectingGeometry(Degrees)
            };
            return baseGeometry;
        }

        public Geometry CreateActiveRangeArrowGeometry()
        {
            var fullArrowGeometry = FullArrowGeometry;

            // With StartAt45Degrees, the wedge from 0 to 45 degrees is cut out of the arrow,
            // leaving its upper part. Otherwise Geometry.Empty is excluded, which leaves the arrow
            // whole.
            var withFortyFiveDegreeExclusion = new CombinedGeometry()
            {
                GeometryCombineMode = GeometryCombineMode.Exclude,
                Geometry1 = fullArrowGeometry,
                Geometry2 = (StartAt45Degrees ? GetIntersectingGeometry(45) : Geometry.Empty)
            };
            return withFortyFiveDegreeExclusion;
        }

        /// <summary>
        /// Required because in the XAML this will create a shared resource that will be distrubted to all property instances
        /// </summary>
        public Geometry FullArrowGeometry
        {
            // The path is parsed anew on each get, so every caller receives its own geometry
            // object.
            get { return Geometry.Parse("M69,74A65,65,0,0,0,10,3L10,0 0,5 10,10 10,7A65,65,0,0,1,65,74z"); }
        }

        public Geometry CreateActiveRangePieGeometry()
        {
            // Without the 45 degree start the whole quarter pie is active; with it, only the upper
            // half from 45 to 90 degrees is.
            if (!StartAt45Degrees)
                return FullPieGeometry;
            else
                return SecondEigthPieGeometry;
        }

        /// <summary>
        /// Required because in the XAML this will create a shared resource that will be distrubted to all property instances
        /// </summary>
        public Geometry FullPieGeometry
        {
            // Quarter disc of radius 58 centred on (0,74): its left edge runs up to (0,16), an arc
            // leads to (58,74), and the figure closes along the bottom edge. Angles are measured
            // from that bottom edge, counting up toward the left edge.
            get { return Geometry.Parse("M0,74L0,16 0,16A58,58,0,0,1,58,74z"); }
        }

        public Geometry FirstEigthPieGeometry
        {
            get
            {
                // Keeps the lower half of the pie, 0 to 45 degrees, by intersecting it with the 45
                // degree wedge.
                Geometry firstHalf = new CombinedGeometry
                {
                    GeometryCombineMode = GeometryCombineMode.Intersect,
                    Geometry1 = FullPieGeometry,
                    Geometry2 = GetIntersectingGeometry(45),
                };
                return firstHalf;
            }
        }

        public Geometry SecondEigthPieGeometry
        {
            get
            {
                // Keeps the upper half, 45 to 90 degrees, by excluding the same wedge instead of
                // intersecting with it.
                Geometry secondHalf = new CombinedGeometry
                {
                    GeometryCombineMode = GeometryCombineMode.Exclude,
                    Geometry1 = FullPieGeometry,
                    Geometry2 = GetIntersectingGeometry(45),
                };
                return secondHalf;
            }
        }

        public Geometry FortyFiveDegreeLineGeometry
        {
            get
            {
                // The triangle's lower edge runs from the corner through (58,16), exactly along
                // the 45 degree diagonal, and its upper edge rises a little more steeply. Clipping
                // it to the pie leaves a thin wedge that marks the 45 degree boundary.
                Geometry line = new CombinedGeometry
                {
                    GeometryCombineMode = GeometryCombineMode.Intersect,
                    Geometry1 = FullPieGeometry,
                    Geometry2 = Geometry.Parse("M 0 74 L 58 16 L 58 0.5 Z")
                };
                return line;
            }
        }
        
        private Geometry GetIntersectingGeometry(double degrees)
        {
            // Converts degrees to radians (degrees times pi over 180); for example, 45 gives about
            // 0.785.
            var rad = (degrees * (Math.PI / 2)) / 90;
            var pathGeometry = new PathGeometry
            {
                Figures = new PathFigureCollection
                {
                    new PathFigure
                    {
                        // The apex sits just right of x = 0 at the pie's corner. From there the
                        // triangle goes out along the angle to radius 1000, across to the point
                        // 1000 along the horizontal, and closes. Y is subtracted because screen Y
                        // grows downward, so positive angles open upward. At 0 degrees the two far
                        // points coincide and the wedge has no area, so a Degrees of 0 shows no
                        // slice.
                        StartPoint = new Point(0.01, 74),
                        IsClosed = true,
                        Segments = new PathSegmentCollection
                        {
                            new LineSegment{Point = new Point(0.01 + Math.Cos(rad) * _intersectingPathRadius, 74 - Math.Sin(rad) * _intersectingPathRadius)},
                            new LineSegment{Point = new Point(0.01 + _intersectingPathRadius, 74)}
                        }
                    }
                }
            };
            return pathGeometry;

        }

        #region Dependency Properties

        /// <summary>
        /// SmallIconMode, IsInSetup, IsInProgress and StartLevelIsTwo are registered without
        /// callbacks and are never read in this class, so their effect lies only in whatever binds
        /// to them.
        /// </summary>
        public static readonly DependencyProperty SmallIconModeProperty = DependencyProperty.Register(
            "SmallIconMode", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Changing Side re-applies the mirror transform.
        /// </summary>
        public static readonly DependencyProperty SideProperty = DependencyProperty.Register("Side", typeof(FittingSide), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(FittingSide.Left, (o, e) =>
        {
            var userControl = o as AutoAccProgressControl;
            userControl.UpdateOrientationForSide();
        }
            ));

        /// <summary>
        /// CurrentSide has an empty change callback, so setting it changes nothing this class
        /// draws.
        /// </summary>
        public static readonly DependencyProperty CurrentSideProperty = DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(FittingSide.None, (o, e) =>
        {
        }));

        /// <summary>
        /// Each Degrees change rebuilds all geometries, not just the progress slice.
        /// </summary>
        public static readonly DependencyProperty DegreesProperty = DependencyProperty.Register("Degrees", typeof(double), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(0.0, (o, e) =>
        {
            (o as AutoAccProgressControl).UpdateGeometries();
        }));

        public static readonly DependencyProperty StartAt45DegreesProperty = DependencyProperty.Register("StartAt45Degrees", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false, (o, e) =>
        {
            (o as AutoAccProgressControl).UpdateGeometries();
        }));

        public static readonly DependencyProperty IsInSetupProperty = DependencyProperty.Register(
           "IsInSetup", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsInProgressProperty = DependencyProperty.Register(
            "IsInProgress", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty StartLevelIsTwoProperty = DependencyProperty.Register(
            "StartLevelIsTwo", typeof(bool), typeof(AutoAccProgressControl), new FrameworkPropertyMetadata(false));

        #endregion

    }
}
