/*
 * Holds the state of one draggable handle on a graph curve: its position, size, selection, hover
 * and playing flags. From these it derives the brushes, the visibility and the enlarged hover
 * geometry that a bound handle element reads. Fill, Stroke, Visibility, Diameter and the offsets
 * raise no events by themselves, so each setter that feeds them raises change events for the names
 * that depend on it. Many derived values also read settings from the parent GraphCurveControl,
 * such as its enabled state, handle display flags and highlight colour. Turning
 * IsPlayingVerifyComfort on adds an expanding, fading ring to this handle's canvas, which is found
 * by matching Index against the DataContext of the curve's handle canvases; turning it off removes
 * the ring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Shapes;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// A segment is a data point for a curve.  So, if you think of a curve as being graphed using a set of x,y coordinates (that represent data points along the curve),
    /// then a segment represents one of those coordinate pairs for a set/grouping of curves (there are multiple curves sets of segments on a graph.. one for each curve group.
    /// For more on curve groups, see the "CurveGroupControl" class).
    /// </summary>
    public class AdjustableSegmentData : PropertyChangedViewModel
    {
        /// <summary>
        /// The owning curve supplies the enabled state, display flags, colours and tooltip
        /// callback, and holds the element tree that is searched for this handle's canvas.
        /// </summary>
        private GraphCurveControl _parentCurve;

        /// <summary>
        /// GetGrabHandleElementCanvas matches on this value and returns the first canvas whose
        /// segment has the same Index, so a curve's segments need distinct indexes for the ring to
        /// land on the right handle.
        /// </summary>
        private int _index;
        private int _graphX; // the value of the x axis used to create the curve points.

        // Private members to support properties
        private bool _isPlayingVerifyComfort;
        private bool _selected;
        private bool _weakSelected;
        private bool _highlighted;
        private double _x;
        private double _y;
        private bool _isMouseOver;
        private double _diameter;
        private double _ellipseOffsetX;
        private double _ellipseOffsetY;
        private double _strokeThickness;

        /// <summary>
        /// The ring added by BeginIsPlayingAnimation. After its animation ends it stays on the
        /// canvas at zero opacity until ClearIsPlayingAnimation removes it and resets this field to
        /// null.
        /// </summary>
        private Ellipse _soundWave = null;
        private readonly Brush _verifyComfortIsPlayingFillBrush = Brushes.LightGreen;
        private readonly Brush _hollowBrush = Brushes.White;

        /// <summary>
        /// Only the identity fields are set here; diameter, offsets and stroke thickness start at
        /// zero until a caller assigns them.
        /// </summary>
        public AdjustableSegmentData(GraphCurveControl parentCurve, int graphX, int index)
        {
            _parentCurve = parentCurve;
            _graphX = graphX;
            _index = index;
        }

        public int Index
        {
            get { return _index; }
        }
        public int GraphX
        {
            get { return _graphX; }
        }
        public string ToolTip
        {
            get
            {
                // The text is fetched from the curve's adjustment callback on every read.
                // IsMouseOver raises ToolTip, so a bound tooltip re-reads the text on each hover.
                return _parentCurve.CurveAdjustmentCallback.GetTooltipText(Index);
            }
        }
        public bool IsPlayingVerifyComfort
        {
            get { return _isPlayingVerifyComfort; }
            set
            {
                // Follow-up work runs only when SetProperty reports a change. Fill depends on this
                // flag, and a true value starts the ring while false removes it, so setting the
                // same value twice neither restarts nor clears the animation.
                if (SetProperty(ref _isPlayingVerifyComfort, value, "IsPlayingVerifyComfort"))
                {
                    OnPropertyChanged("Fill");
                    OnPropertyChanged("Stroke");

                    if (value == true)
                    {
                        BeginIsPlayingAnimation();
                    }
                    else
                    {
                        ClearIsPlayingAnimation();
                    }
                }
            }
        }
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Fill and Visibility both read Selected, so bindings must be told to re-read them
                // when it changes.
                if (SetProperty(ref _selected, value, "Selected"))
                {
                    OnPropertyChanged("Fill");
                    OnPropertyChanged("Stroke");
                    OnPropertyChanged("Visibility");
                }
            }
        }
        public bool WeakSelected
        {
            get { return _weakSelected; }
            set
            {
                if (SetProperty(ref _weakSelected, value, "WeakSelected"))
                {
                    OnPropertyChanged("Fill");
                    OnPropertyChanged("Stroke");
                    OnPropertyChanged("Visibility");
                }
            }
        }
        /// <summary>
        /// Visibility also reads curve-level flags that raise nothing here. The parent can call
        /// this after changing them so that the handles re-evaluate.
        /// </summary>
        public void FirePropertyChanged_Visibility()
        {
            OnPropertyChanged("Visibility");
        }
        public Visibility Visibility
        {
            get
            {
                // A disabled parent curve hides every handle, even a highlighted one. If the curve
                // is enabled, Selected is true, ShowHandlesIfSelected is false and no other flag
                // is set, the result is still Collapsed.
                Visibility result = Visibility.Collapsed;
                if (_parentCurve.IsEnabled == true)
                {
                    if ((Selected && _parentCurve.ShowHandlesIfSelected) || _parentCurve.ShowHandles || _parentCurve.AlwaysShowHandles || Highlighted || WeakSelected)
                    {
                        result = Visibility.Visible;
                    }
                }
                return result;
            }
        }
        public bool Highlighted
        {
            get { return _highlighted; }
            set
            {
                if (SetProperty(ref _highlighted, value, "Highlighted"))
                {
                    OnPropertyChanged("Visibility");
                }
            }
        }
        public Brush Fill
        {
            get
            {
                // The playing state takes priority over selection, and unselected handles are
                // drawn hollow in white. A selected handle uses the highlight colour, or the base
                // colour when the highlight colour is Transparent.
                Brush result = _hollowBrush;
                if (IsPlayingVerifyComfort)
                {
                    result = _verifyComfortIsPlayingFillBrush;
                }
                else if (Selected || WeakSelected)
                {
                    if (_parentCurve.HighlightColor == Colors.Transparent)
                    {
                        result = _parentCurve.GetBaseColorBrush();
                    }
                    else
                    {
                        result = _parentCurve.GetHighlightColorBrush();
                    }
                }
                return result;
            }
        }
        public Brush Stroke
        {
            get
            {
                Brush result;
                // Same colour choice as a selected Fill, but applied regardless of selection, so
                // the outline keeps the curve's colour even when the handle is hollow.
                if (_parentCurve.HighlightColor == Colors.Transparent)
                {
                    result = _parentCurve.GetBaseColorBrush();
                }
                else
                {
                    result = _parentCurve.GetHighlightColorBrush();
                }
                return result;
            }
        }
        public double X
        {
            get { return _x; }
            set { SetProperty(ref _x, value, "X"); }
        }
        public double Y
        {
            get { return _y; }
            set { SetProperty(ref _y, value, "Y"); }
        }

        public bool IsMouseOver
        {
            get { return _isMouseOver; }
            set
            {
                if (SetProperty(ref _isMouseOver, value, "IsMouseOver"))
                {
                    OnPropertyChanged("Diameter");
                    OnPropertyChanged("EllipseOffsetX");
                    OnPropertyChanged("EllipseOffsetY");
                    OnPropertyChanged("ToolTip");
                }
            }
        }
        public double Diameter
        {
            get
            {
                // Hovering enlarges the handle by 30%: a diameter of 10 reads as 13.
                double scaleFactor = IsMouseOver ? 1.3 : 1.0;
                return _diameter * scaleFactor;
            }
            set { SetProperty(ref _diameter, value, "Diameter"); }
        }
        public double EllipseOffsetX
        {
            get
            {
                // The handle shifts by 15% of the base diameter, half of the 30% growth, so the
                // enlarged circle keeps its centre. With a diameter of 10 and an offset of 5,
                // hovering gives an offset of 3.5 and a diameter of 13.
                double mouseOverOffset = IsMouseOver ? -(_diameter * 0.15) : 0.0;
                return _ellipseOffsetX + mouseOverOffset;
            }
            set { SetProperty(ref _ellipseOffsetX, value, "EllipseOffsetX"); }
        }
        public double EllipseOffsetY
        {
            get
            {
                double mouseOverOffset = IsMouseOver ? -(_diameter * 0.15) : 0.0;
                return _ellipseOffsetY + mouseOverOffset;
            }
            set { SetProperty(ref _ellipseOffsetY, value, "EllipseOffsetY"); }
        }
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { SetProperty(ref _strokeThickness, value, "StrokeThickness"); }
        }
        /// <summary>
        /// Places a new ring over the handle as currently shown, including any hover enlargement,
        /// since it reads Diameter and the offsets. Over 0.5 s the ring moves left and up by 15 and
        /// grows by 30, so it widens evenly about the same centre while fading to transparent. An
        /// offset of 5 and a diameter of 10 end at an offset of −10 and a diameter of 40.
        /// </summary>
        private void BeginIsPlayingAnimation()
        {
            Canvas grabHandleElemCanvas = GetGrabHandleElementCanvas();
            // With no matching canvas nothing is drawn, and _soundWave keeps its previous value.
            if (grabHandleElemCanvas == null) return;

            // A ring left by an earlier start is removed first, so repeated starts do not stack
            // rings on the canvas.
            if ((_soundWave != null) && (grabHandleElemCanvas.Children.Contains(_soundWave)) == true)
            {
                ClearIsPlayingAnimation();
            }

            _soundWave = new Ellipse()
            {
                Stroke = Brushes.Green,
                StrokeThickness = this.StrokeThickness * 0.75,
            };
            grabHandleElemCanvas.Children.Add(_soundWave);

            const double durationInSec = 0.5;
            const double animEllipseAndOffsetChange = 15.0;
            DoubleAnimation offsetLeftAnim = new DoubleAnimation(this.EllipseOffsetX, this.EllipseOffsetX - animEllipseAndOffsetChange, new Duration(TimeSpan.FromSeconds(durationInSec)));
            Storyboard.SetTargetProperty(offsetLeftAnim, new PropertyPath(Canvas.LeftProperty));

            DoubleAnimation offsetTopAnim = new DoubleAnimation(this.EllipseOffsetY, this.EllipseOffsetY - animEllipseAndOffsetChange, new Duration(TimeSpan.FromSeconds(durationInSec)));
            Storyboard.SetTargetProperty(offsetTopAnim, new PropertyPath(Canvas.TopProperty));

            DoubleAnimation diameterWidthAnim = new DoubleAnimation(this.Diameter, this.Diameter + (animEllipseAndOffsetChange * 2), new Duration(TimeSpan.FromSeconds(durationInSec)));
            Storyboard.SetTargetProperty(diameterWidthAnim, new PropertyPath(Ellipse.WidthProperty));

            DoubleAnimation diameterHeightAnim = new DoubleAnimation(this.Diameter, this.Diameter + (animEllipseAndOffsetChange * 2), new Duration(TimeSpan.FromSeconds(durationInSec)));
            Storyboard.SetTargetProperty(diameterHeightAnim, new PropertyPath(Ellipse.HeightProperty));

            DoubleAnimation opacityAnim = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(durationInSec)));
            Storyboard.SetTargetProperty(opacityAnim, new PropertyPath(Ellipse.OpacityProperty));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(offsetLeftAnim);
            storyboard.Children.Add(offsetTopAnim);
            storyboard.Children.Add(diameterWidthAnim);
            storyboard.Children.Add(diameterHeightAnim);
            storyboard.Children.Add(opacityAnim);
            // Passing the ring as the containing object makes the storyboard animate the ring's
            // Canvas.Left, Canvas.Top, Width, Height and Opacity. Each animation has an explicit
            // starting value, so the ring needs no initial position.
            storyboard.Begin(_soundWave);
        }
        private void ClearIsPlayingAnimation()
        {
            Canvas grabHandleElemCanvas = GetGrabHandleElementCanvas();
            // The ring is removed and forgotten only if it is currently on the handle's canvas;
            // otherwise _soundWave is left unchanged.
            if ((grabHandleElemCanvas != null) && (_soundWave != null) && (grabHandleElemCanvas.Children.Contains(_soundWave)) == true)
            {
                grabHandleElemCanvas.Children.Remove(_soundWave);
                _soundWave = null;
            }
        }

        /// <summary>
        /// Takes the first Canvas found under the curve's segment elements as the host of all
        /// handles. For each child, it finds the child's inner Canvas and returns the one whose
        /// segment data has this Index, or null if none matches.
        /// </summary>
        private Canvas GetGrabHandleElementCanvas()
        {
            Canvas grabHandleElemCanvas = WPFUtilities.FindVisualDescendantByType<Canvas>(_parentCurve._adjustableSegmentElements);
            if (grabHandleElemCanvas != null)
            {
                foreach (object child in grabHandleElemCanvas.Children)
                {
                    Canvas childCanvas = WPFUtilities.FindVisualDescendantByType<Canvas>(child as FrameworkElement);
                    if (childCanvas != null)
                    {
                        // Matching is by Index, not by reference, because each handle's inner
                        // canvas carries its AdjustableSegmentData as its DataContext.
                        if (((AdjustableSegmentData)(childCanvas.DataContext)).Index == this.Index)
                        {
                            return childCanvas;
                        }
                    }
                }
            }
            return null;
        }
    }
}
